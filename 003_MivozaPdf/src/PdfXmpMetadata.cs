/*
 * Builds, keeps and rewrites the XMP metadata packet of a PDF in one COS Metadata stream.
 * ResolveReference reads any packet already in the stream, reuses or wraps its x:xmpmeta root, and
 * finds or creates one rdf:Description each for Dublin Core, PDF and XMP basic properties, filling
 * them from a PdfDocumentInformation. Flags, part and conformance set through the internal
 * properties decide whether PDF/UA and PDF/A identification blocks are added, so they must be set
 * before ResolveReference runs. The tree is then written back as UTF-8 between xpacket markers,
 * while the Metadata property reads or replaces the raw stream text directly.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Xml;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Wraps a single metadata stream; the document information is not stored but passed in on each
    /// ResolveReference call, so every call rebuilds the packet from the values passed at that
    /// moment.
    /// </summary>
    public class PdfXmpMetadata
    {
        #region Private structures

        /// <summary>
        /// A PDF/UA identification block with one composite format slot, {0}, for the part number;
        /// if it is filled with string.Format, any literal brace added to the text has to be
        /// doubled.
        /// </summary>
        private const string pdfuaTemplate = "<rdf:Description rdf:about=\"\" xmlns:pdfuaid=\"http://www.aiim.org/pdfua/ns/id/\">\r\n" +
                                             "    <pdfuaid:part>{0}</pdfuaid:part>\r\n" +
                                             "</rdf:Description>\r\n";

        /// <summary>
        /// Two rdf:Description blocks joined as raw text: the first declares the extension schemas
        /// for the pdf, xmpMM and pdfaid properties, the second holds the PDF/A identity, with {0}
        /// taking part and {1} taking conformance at the string.Format call in ResolveReference.
        /// The text holds no other braces; any literal brace added to it must be written as {{ or
        /// }} or string.Format throws, and because ResolveReference swallows exceptions the packet
        /// would then silently not be rewritten.
        /// </summary>
        private const string pdfaExtensionTemplate = "<rdf:Description rdf:about=\"\"\r\n" + 
                                               "    xmlns:pdfaExtension=\"http://www.aiim.org/pdfa/ns/extension/\"" +
                                               "    xmlns:pdfaSchema=\"http://www.aiim.org/pdfa/ns/schema#\"" +
                                               "    xmlns:pdfaProperty=\"http://www.aiim.org/pdfa/ns/property#\">\r\n" +
                                               "<pdfaExtension:schemas>\r\n" +
                                               "   <rdf:Bag>\r\n" +
                                               "      <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "         <pdfaSchema:namespaceURI>http://ns.adobe.com/pdf/1.3/</pdfaSchema:namespaceURI>\r\n" +
                                               "         <pdfaSchema:prefix>pdf</pdfaSchema:prefix>\r\n" +
                                               "         <pdfaSchema:schema>Adobe PDF Schema</pdfaSchema:schema>\r\n" +
                                               "         <pdfaSchema:property>\r\n" +
                                               "            <rdf:Seq>\r\n" +
                                               "               <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n" +
                                               "                  <pdfaProperty:description>A name object indicating whether the document has been modified to include trapping information</pdfaProperty:description>\r\n" +
                                               "                  <pdfaProperty:name>Trapped</pdfaProperty:name>\r\n" +
                                               "                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n" +
                                               "               </rdf:li>\r\n" +
                                               "            </rdf:Seq>\r\n" +
                                               "         </pdfaSchema:property>\r\n" +
                                               "      </rdf:li>\r\n" +
                                               "      <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "         <pdfaSchema:namespaceURI>http://ns.adobe.com/xap/1.0/mm/</pdfaSchema:namespaceURI>\r\n" +
                                               "         <pdfaSchema:prefix>xmpMM</pdfaSchema:prefix>\r\n" +
                                               "         <pdfaSchema:schema>XMP Media Management Schema</pdfaSchema:schema>\r\n" +
                                               "         <pdfaSchema:property>\r\n" +
                                               "            <rdf:Seq>\r\n" +
                                               "               <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n" +
                                               "                  <pdfaProperty:description>UUID based identifier for specific incarnation of a document</pdfaProperty:description>\r\n" +
                                               "                  <pdfaProperty:name>InstanceID</pdfaProperty:name>\r\n" +
                                               "                  <pdfaProperty:valueType>URI</pdfaProperty:valueType>\r\n" +
                                               "               </rdf:li>\r\n" +
                                               "            </rdf:Seq>\r\n" +
                                               "         </pdfaSchema:property>\r\n" +
                                               "      </rdf:li>\r\n" +
                                               "      <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "         <pdfaSchema:namespaceURI>http://www.aiim.org/pdfa/ns/id/</pdfaSchema:namespaceURI>\r\n" +
                                               "         <pdfaSchema:prefix>pdfaid</pdfaSchema:prefix>\r\n" +
                                               "         <pdfaSchema:schema>PDF/A ID Schema</pdfaSchema:schema>\r\n" +
                                               "         <pdfaSchema:property>\r\n" +
                                               "            <rdf:Seq>\r\n" +
                                               "               <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n" +
                                               "                  <pdfaProperty:description>Part of PDF/A standard</pdfaProperty:description>\r\n" +
                                               "                  <pdfaProperty:name>part</pdfaProperty:name>\r\n" +
                                               "                  <pdfaProperty:valueType>Integer</pdfaProperty:valueType>\r\n" +
                                               "               </rdf:li>\r\n" +
                                               "               <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n" +
                                               "                  <pdfaProperty:description>Amendment of PDF/A standard</pdfaProperty:description>\r\n" +
                                               "                  <pdfaProperty:name>amd</pdfaProperty:name>\r\n" +
                                               "                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n" +
                                               "               </rdf:li>\r\n" +
                                               "               <rdf:li rdf:parseType=\"Resource\">\r\n" +
                                               "                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n" +
                                               "                  <pdfaProperty:description>Conformance level of PDF/A standard</pdfaProperty:description>\r\n" +
                                               "                  <pdfaProperty:name>conformance</pdfaProperty:name>\r\n" +
                                               "                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n" +
                                               "               </rdf:li>\r\n" +
                                               "            </rdf:Seq>\r\n" +
                                               "         </pdfaSchema:property>\r\n" +
                                               "      </rdf:li>\r\n" +
                                               "   </rdf:Bag>\r\n" +
                                               "</pdfaExtension:schemas>\r\n" +
                                               "</rdf:Description>\r\n" +
                                               "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\">\r\n" +
                                               "    <pdfaid:part>{0}</pdfaid:part>\r\n" +
                                               "    <pdfaid:conformance>{1}</pdfaid:conformance>\r\n" +
                                               "</rdf:Description>\r\n";

        #endregion

        #region Private fields

        /// <summary>
        /// The Metadata stream that every member reads or writes; OpenStream hands the same
        /// instance out, so changes through Metadata or ResolveReference are visible to whoever
        /// holds it.
        /// </summary>
        private PdfCosStream stream;
        /// <summary>
        /// Read by ResolveReference to decide whether PDF/A identification and extension schemas
        /// are added; it is false until set through FormatClient.
        /// </summary>
        private bool isPdfA;
        /// <summary>
        /// Written as pdfaid:part for PDF/A and also as pdfuaid:part for PDF/UA, so both
        /// identification blocks carry the same value.
        /// </summary>
        private string part;
        /// <summary>
        /// Written as pdfaid:conformance, either through the template or through
        /// UpdatePdfAIdentification.
        /// </summary>
        private string conformance;
        /// <summary>
        /// Read by ResolveReference to decide whether the pdfuaid Description is found or created
        /// and filled.
        /// </summary>
        private bool isPdfUA;
        /// <summary>
        /// These three strings are only stored and returned through ToggleSelection, BatchBuildView
        /// and BuildDatabase; nothing shown here writes them into the packet.
        /// </summary>
        private string firstText;
        private string secondText;
        private string thirdText;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a fresh, empty metadata stream with PDF/A defaults, for a document that has no
        /// packet yet.
        /// </summary>
        public PdfXmpMetadata()
        {
            stream = new PdfCosStream();

            // Marks the stream dictionary as a Metadata stream of subtype XML, the entries a PDF
            // metadata stream carries.
            stream[PdfNames.Type] = PdfNames.Metadata;
            stream[PdfNames.Subtype] = PdfNames.XML;

            // The new block stream starts with length zero, so ResolveReference skips loading and
            // builds the whole tree from scratch on its first call.
            stream.InternalStream = new PdfBlockStream();

            // Defaults that, when FormatClient is set, produce pdfaid:part 1 and
            // pdfaid:conformance B; with IncreaseDeployment set, the same "1" becomes
            // pdfuaid:part.
            part = "1";
            conformance = "B";
        }

        /// <summary>
        /// Wraps an existing stream, such as one read from a file; part and conformance stay null
        /// and both flags false, so no identification block is written until they are set, and a
        /// null value filled into the template by string.Format becomes an empty string.
        /// </summary>
        internal PdfXmpMetadata(PdfCosStream stream)
        {
            this.stream = stream;
        }
        #endregion

        #region Internal properties

        /// <summary>
        /// Gives the underlying COS stream to callers that need to place it into the document's
        /// object structure.
        /// </summary>
        internal PdfCosStream OpenStream
        {
            get { return this.stream; }
        }

        /// <summary>
        /// Sets or reads the PDF/A flag that ResolveReference checks.
        /// </summary>
        internal bool FormatClient
        {
            get { return this.isPdfA; }
            set { this.isPdfA = value; }
        }

        /// <summary>
        /// Sets or reads the part value used for both pdfaid:part and pdfuaid:part.
        /// </summary>
        internal String NavigateQueue
        {
            get { return this.part; }
            set { this.part = value; }
        }

        /// <summary>
        /// Sets or reads the conformance value written as pdfaid:conformance.
        /// </summary>
        internal String SplitMenu
        {
            get { return this.conformance; }
            set { this.conformance = value; }
        }

        /// <summary>
        /// Sets or reads the PDF/UA flag that ResolveReference checks.
        /// </summary>
        internal bool IncreaseDeployment
        {
            get { return this.isPdfUA; }
            set { this.isPdfUA = value; }
        }

        internal string ToggleSelection
        {
            get => firstText;
            set => firstText = value;
        }

        internal String BatchBuildView
        {
            set { this.secondText = value; }
            get { return this.secondText; }
        }

        internal String BuildDatabase
        {
            set { this.thirdText = value; }
            get { return this.thirdText; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Raw access to the packet text, with no parsing or validation; what is set here is what
        /// ResolveReference later loads and merges into.
        /// </summary>
        public string Metadata
        {
            get
            {
                // Reads through DecodedStream, so a filtered stream loaded from a file yields its
                // decoded bytes, which are then turned into text as UTF-8.
                byte[] data = ((stream.DecodedStream as PdfBlockStream).BuildDatabase());
                string text = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);

                return text;
            }
            set
            {
                // A null value is stored as an empty packet, which leaves the stream with length
                // zero, so the next ResolveReference builds a new tree instead of loading.
                if (value == null)
                    value = "";

                byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
                // The bytes written below are not encoded, so any Filter left from a loaded stream
                // is removed; keeping it would make readers try to decode plain text.
                stream[PdfNames.Filter] = null;
                // Truncating first makes the write replace the old content; without it, a shorter
                // text would leave the tail of the previous packet behind.
                stream.InternalStream.SetLength(0L);
                stream.InternalStream.Write(data, 0, data.Length);
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Merges the document information into the packet and rewrites the stream. Existing
        /// Descriptions and their unrelated children are kept; only the properties this class owns
        /// are overwritten. Exceptions are caught and dropped, so a caller gets no signal that the
        /// packet was not rewritten.
        /// </summary>
        internal void ResolveReference(PdfDocumentInformation documentInfo)
        {
            // document is the tree that will be written; loadedDocument holds whatever the stream
            // contained until it is either adopted as document or wrapped under a new root.
            var document = new XmlDocument();
            var loadedDocument = new XmlDocument();

            try
            {
                var names = new XmlNameCache();

                // An empty stream has nothing to parse, so loading is skipped and a new tree is
                // built below.
                if (stream.InternalStream.Length > 0)
                {
                    loadedDocument.Load(stream.DecodedStream);

                    // Only a tree whose root is xmpmeta is taken over as is; any other root is
                    // kept aside in loadedDocument so it can be wrapped below.
                    if (loadedDocument.Root != null &&
                        loadedDocument.Root.Name.LocalName == "xmpmeta")
                    {
                        document = loadedDocument;
                        // Clearing loadedDocument stops the wrapping step below from inserting the
                        // same root into itself.
                        loadedDocument = null;
                    }
                }

                // Still null when the stream was empty or its root was not xmpmeta; in both cases
                // a new x:xmpmeta root with the adobe:ns:meta/ namespace is made.
                if (document.Root == null)
                {
                    document.Root = new XmlNode(names.GetName("x:xmpmeta"));
                    document.Root.Attributes = new Dictionary<XmlName, string>();
                    document.Root.Attributes[names.GetName("xmlns:x")] = "adobe:ns:meta/";
                    document.Root.XmlNamespace = names.GetName("xmlns:x");

                    // Example: a stored packet whose root is rdf:RDF rather than xmpmeta ends up
                    // here and is placed under the new x:xmpmeta, so the rdf:RDF lookup below can
                    // find it and its content is kept.
                    if (loadedDocument != null && loadedDocument.Root != null)
                    {
                        document.Root.ChildNodes.Add(loadedDocument.Root);
                        loadedDocument.Root.ParentNode = document.Root;
                        loadedDocument = null;
                    }
                }

                XmlNode root = document.Root;
                // Every Description the class writes goes into this rdf:RDF element; when none
                // exists, one is created with the RDF namespace declared on it.
                XmlNode rdf = root.SelectSingleNode("rdf:RDF");

                if (rdf == null)
                {
                    rdf = new XmlNode(names.GetName("rdf:RDF"));
                    rdf.Attributes = new Dictionary<XmlName, string>();
                    rdf.Attributes[names.GetName("xmlns:rdf")] = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
                    rdf.XmlNamespace = names.GetName("xmlns:rdf");

                    document.Root.ChildNodes.Add(rdf);
                    rdf.ParentNode = document.Root;
                }

                // The lookup passes the xmlns:dc declaration along with the element name, so a
                // Description carrying another schema is not reused for Dublin Core; the same
                // pattern picks the pdf, xmp, pdfuaid, pdfaExtension and pdfaid blocks below.
                var dcDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:dc", null);

                if (dcDescription == null)
                {
                    dcDescription = new XmlNode(names.GetName("rdf:Description"));
                    dcDescription.Attributes = new Dictionary<XmlName, string>();
                    dcDescription.Attributes[names.GetName("rdf:about")] = "";
                    dcDescription.Attributes[names.GetName("xmlns:dc")] = "http://purl.org/dc/elements/1.1/";

                    rdf.ChildNodes.Add(dcDescription);
                    dcDescription.ParentNode = rdf;

                    // dc:format is only added when the Dublin Core Description is first created; a
                    // loaded Description keeps whatever format it already has.
                    var format = new XmlNode(names.GetName("dc:format"));
                    format.Content = "application/pdf";
                    dcDescription.ChildNodes.Add(format);
                    format.ParentNode = dcDescription;
                }

                // Runs on both found and new Descriptions, so title, description, creator and,
                // when keywords exist, subject always reflect the current document information.
                this.UpdateDublinCore(dcDescription, names, documentInfo);

                // Keywords and Producer are kept in their own Description under the pdf namespace.
                var pdfDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:pdf", null);

                if (pdfDescription == null)
                {
                    pdfDescription = new XmlNode(names.GetName("rdf:Description"));
                    pdfDescription.Attributes = new Dictionary<XmlName, string>();
                    pdfDescription.Attributes[names.GetName("rdf:about")] = "";
                    pdfDescription.Attributes[names.GetName("xmlns:pdf")] = "http://ns.adobe.com/pdf/1.3/";

                    rdf.ChildNodes.Add(pdfDescription);
                    pdfDescription.ParentNode = rdf;
                }

                this.UpdatePdfProperties(pdfDescription, names, documentInfo);

                // CreatorTool and the two dates are kept in their own Description under the xmp
                // namespace.
                var xmpDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:xmp", null);

                if (xmpDescription == null)
                {
                    xmpDescription = new XmlNode(names.GetName("rdf:Description"));
                    xmpDescription.Attributes = new Dictionary<XmlName, string>();
                    xmpDescription.Attributes[names.GetName("rdf:about")] = "";
                    xmpDescription.Attributes[names.GetName("xmlns:xmp")] = "http://ns.adobe.com/xap/1.0/";

                    rdf.ChildNodes.Add(xmpDescription);
                    xmpDescription.ParentNode = rdf;
                }

                this.UpdateXmpProperties(xmpDescription, names, documentInfo);

                // When the flag is off, nothing here removes a pdfuaid Description a loaded packet
                // may already carry.
                if (this.isPdfUA)
                {
                    var pdfuaDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:pdfuaid", null);

                    if (pdfuaDescription == null)
                    {
                        pdfuaDescription = new XmlNode(names.GetName("rdf:Description"));
                        pdfuaDescription.Attributes = new Dictionary<XmlName, string>();
                        pdfuaDescription.Attributes[names.GetName("rdf:about")] = "";
                        pdfuaDescription.Attributes[names.GetName("xmlns:pdfuaid")] = "http://www.aiim.org/pdfua/ns/id/";

                        rdf.ChildNodes.Add(pdfuaDescription);
                        pdfuaDescription.ParentNode = rdf;
                    }

                    // Writes the shared part value, so with the defaults of the public constructor
                    // the block reads pdfuaid:part 1.
                    this.UpdatePdfUAIdentification(pdfuaDescription, names);
                }

                // When the flag is off, PDF/A blocks in a loaded packet are left as they are.
                if (this.isPdfA)
                {
                    var extensionDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:pdfaExtension", null);

                    // A found extension Description is updated in place; only when none exists is
                    // the full template inserted.
                    if (extensionDescription != null)
                    {
                        var pdfaIdDescription = rdf.SelectSingleNode("rdf:Description", "xmlns:pdfaid", null);

                        // The template writes the identity in a Description of its own; when such
                        // a block is found beside the extension Description, it is removed and
                        // UpdatePdfAIdentification rewrites part and conformance into the
                        // extension Description, so the values appear once rather than in two
                        // places that could disagree.
                        if (pdfaIdDescription != null &&
                            pdfaIdDescription != extensionDescription)
                            rdf.ChildNodes.Remove(pdfaIdDescription);

                        this.UpdatePdfAIdentification(extensionDescription, names);
                    }
                    else
                    {
                        // Example: with part "2" and conformance "U" the second block of the
                        // template becomes pdfaid:part 2 and pdfaid:conformance U.
                        var extensionXml = string.Format(pdfaExtensionTemplate, this.part, this.conformance);

                        // The template text is inserted as a raw node and written out as it
                        // stands, not built node by node.
                        extensionDescription = new XmlRawNode(extensionXml);
                        rdf.ChildNodes.Add(extensionDescription);
                        extensionDescription.ParentNode = rdf;
                    }
                }

                // The stream is emptied only after the whole tree has been built, so a failure
                // while reading or updating the tree leaves the old bytes in place. The new bytes
                // are plain, so a Filter of the loaded packet is dropped.
                stream[PdfNames.Filter] = null;
                stream.InternalStream.SetLength(0L);
                // The begin marker holds a U+FEFF byte order mark inside the attribute, the usual
                // signal in an XMP packet header for the byte encoding of the packet; it is written
                // in UTF-8 like the packet.
                byte[] header = System.Text.Encoding.UTF8.GetBytes("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\r\n");
                stream.InternalStream.Write(header, 0, header.Length);

                // Indented UTF-8 output without an XML declaration, because the xpacket header
                // already opens the stream and a declaration after it would not be at the start of
                // the document.
                var settings = new System.Xml.XmlWriterSettings();

                settings.Encoding = System.Text.Encoding.UTF8;
                settings.Indent = true;
                // Characters that XML does not allow are written through rather than raising an
                // error, since such an error would fall into the catch and the old packet, already
                // truncated above, would not be rewritten.
                settings.CheckCharacters = false;
                settings.OmitXmlDeclaration = true;

                // The writer is opened on the same stream after the header, so the XML lands right
                // behind the xpacket begin marker.
                var writer = System.Xml.XmlWriter.Create(stream.InternalStream, settings);
                document.Root.Save(writer);
                // Flushing pushes the writer's buffered output into the stream before the closing
                // marker is passed to the stream below; without it the marker could be placed
                // before the last part of the XML.
                writer.Flush();

                // Passes the stream together with the closing xpacket end marker, with the "w"
                // value in place, to ControlSerializer.AddToolbar.
                ControlSerializer.AddToolbar(stream.InternalStream, "\r\n<?xpacket end=\"w\"?>");
            }
            catch
            {
            }
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Rewrites the Dublin Core properties under description. Each property's old children are
        /// cleared before the new container is added, so repeated calls replace rather than pile up
        /// values. Title and description use an rdf:Alt with one x-default item, creator an rdf:Seq
        /// with one item, and subject an rdf:Bag.
        /// </summary>
        private void UpdateDublinCore(XmlNode description, XmlNameCache names, PdfDocumentInformation documentInfo)
        {
            XmlNode titleOwner = description;
            XmlNode title = titleOwner.SelectSingleNode("dc:title");

            if (title == null)
            {
                title = new XmlNode(names.GetName("dc:title"));
                description.ChildNodes.Add(title);
                title.ParentNode = description;
            }

            // Clearing first drops any language alternatives a loaded packet had, leaving only the
            // x-default entry made below.
            title.ChildNodes.Clear();

            XmlNode container = new XmlNode(names.GetName("rdf:Alt"));
            title.ChildNodes.Add(container);
            container.ParentNode = title;

            XmlNode item = new XmlNode(names.GetName("rdf:li"));
            container.ChildNodes.Add(item);
            item.ParentNode = container;
            item.Attributes = new Dictionary<XmlName, string>();
            // The xml:lang attribute marks this as the default language entry of the alternative.
            item.Attributes[names.GetName("xml:lang")] = "x-default";
            item.Content = documentInfo.Title;

            XmlNode descriptionOwner = description;
            XmlNode subjectDescription = descriptionOwner.SelectSingleNode("dc:description");

            if (subjectDescription == null)
            {
                subjectDescription = new XmlNode(names.GetName("dc:description"));
                description.ChildNodes.Add(subjectDescription);
                subjectDescription.ParentNode = description;
            }

            subjectDescription.ChildNodes.Clear();

            container = new XmlNode(names.GetName("rdf:Alt"));
            subjectDescription.ChildNodes.Add(container);
            container.ParentNode = subjectDescription;

            item = new XmlNode(names.GetName("rdf:li"));
            container.ChildNodes.Add(item);
            item.ParentNode = container;
            item.Attributes = new Dictionary<XmlName, string>();
            item.Attributes[names.GetName("xml:lang")] = "x-default";
            item.Content = documentInfo.Subject;

            // With no keywords an existing dc:subject is neither updated nor removed, so a loaded
            // list of subjects stays in the packet.
            if (documentInfo.Keywords.Length > 0)
            {
                XmlNode subjectOwner = description;
                XmlNode subject = subjectOwner.SelectSingleNode("dc:subject");

                if (subject == null)
                {
                    subject = new XmlNode(names.GetName("dc:subject"));
                    description.ChildNodes.Add(subject);
                    subject.ParentNode = description;
                }

                subject.ChildNodes.Clear();

                XmlNode bag = new XmlNode(names.GetName("rdf:Bag"));
                subject.ChildNodes.Add(bag);
                bag.ParentNode = subject;

                // Keywords may be separated by commas or semicolons; "pdf; xmp,tags" becomes pdf,
                // xmp and tags after trimming. Two separators in a row, as in "a,,b", give an
                // empty item between them.
                string[] keywords = documentInfo.Keywords.Split(new char[] { ',', ';' });

                for (int index = 0; index < keywords.Length; index++)
                {
                    item = new XmlNode(names.GetName("rdf:li"));
                    bag.ChildNodes.Add(item);
                    item.ParentNode = bag;
                    item.Content = keywords[index].Trim();
                }
            }

            XmlNode creatorOwner = description;
            // Only one author string is written, as the single rdf:li of the creator sequence.
            XmlNode creator = creatorOwner.SelectSingleNode("dc:creator");

            if (creator == null)
            {
                creator = new XmlNode(names.GetName("dc:creator"));
                description.ChildNodes.Add(creator);
                creator.ParentNode = description;
            }

            creator.ChildNodes.Clear();

            container = new XmlNode(names.GetName("rdf:Seq"));
            creator.ChildNodes.Add(container);
            container.ParentNode = creator;

            item = new XmlNode(names.GetName("rdf:li"));
            container.ChildNodes.Add(item);
            item.ParentNode = container;
            item.Content = documentInfo.Author;
        }

        /// <summary>
        /// Fills Keywords and Producer in the pdf Description, creating each element when it is
        /// missing and replacing only its content otherwise.
        /// </summary>
        private void UpdatePdfProperties(XmlNode description, XmlNameCache names, PdfDocumentInformation documentInfo)
        {
            XmlNode keywordsOwner = description;
            XmlNode keywords = keywordsOwner.SelectSingleNode("pdf:Keywords");

            if (keywords == null)
            {
                keywords = new XmlNode(names.GetName("pdf:Keywords"));
                description.ChildNodes.Add(keywords);
                keywords.ParentNode = description;
            }

            // pdf:Keywords receives the whole keyword string unsplit, unlike dc:subject, which
            // holds the split list.
            keywords.Content = documentInfo.Keywords;

            XmlNode producerOwner = description;
            XmlNode producer = producerOwner.SelectSingleNode("pdf:Producer");

            if (producer == null)
            {
                producer = new XmlNode(names.GetName("pdf:Producer"));
                description.ChildNodes.Add(producer);
                producer.ParentNode = description;
            }

            producer.Content = documentInfo.Producer;
        }

        /// <summary>
        /// Fills CreatorTool, CreateDate and ModifyDate in the xmp Description, each found or
        /// created and then given new content.
        /// </summary>
        private void UpdateXmpProperties(XmlNode description, XmlNameCache names, PdfDocumentInformation documentInfo)
        {
            XmlNode toolOwner = description;
            XmlNode creatorTool = toolOwner.SelectSingleNode("xmp:CreatorTool");

            if (creatorTool == null)
            {
                creatorTool = new XmlNode(names.GetName("xmp:CreatorTool"));
                description.ChildNodes.Add(creatorTool);
                creatorTool.ParentNode = description;
            }

            creatorTool.Content = documentInfo.Creator;

            XmlNode createOwner = description;
            XmlNode createDate = createOwner.SelectSingleNode("xmp:CreateDate");

            if (createDate == null)
            {
                createDate = new XmlNode(names.GetName("xmp:CreateDate"));
                description.ChildNodes.Add(createDate);
                createDate.ParentNode = description;
            }

            // Both dates are passed through Component.DetachAspect, and the string it returns
            // becomes the element content.
            createDate.Content = Component.DetachAspect(documentInfo.CreationDate);

            XmlNode modifyOwner = description;
            XmlNode modifyDate = modifyOwner.SelectSingleNode("xmp:ModifyDate");

            if (modifyDate == null)
            {
                modifyDate = new XmlNode(names.GetName("xmp:ModifyDate"));
                description.ChildNodes.Add(modifyDate);
                modifyDate.ParentNode = description;
            }

            modifyDate.Content = Component.DetachAspect(documentInfo.ModifyDate);
        }

        /// <summary>
        /// Declares the pdfuaid namespace on the Description and writes the part field into
        /// pdfuaid:part.
        /// </summary>
        private void UpdatePdfUAIdentification(XmlNode description, XmlNameCache names)
        {
            this.SetNamespace(description, "pdfuaid", "http://www.aiim.org/pdfua/ns/id/", names);
            this.SetChildContent(description, "pdfuaid:part", this.part, names);
        }

        /// <summary>
        /// Brings a found extension Description up to date: the pdfaid, pdfaSchema and pdfaProperty
        /// namespaces are declared on it so the identity and schema elements resolve, part and
        /// conformance are written, and a pdfaExtension:schemas element is made sure to exist; a
        /// newly added schemas element is left empty.
        /// </summary>
        private void UpdatePdfAIdentification(XmlNode description, XmlNameCache names)
        {
            this.SetNamespace(description, "pdfaid", "http://www.aiim.org/pdfa/ns/id/", names);
            this.SetNamespace(description, "pdfaSchema", "http://www.aiim.org/pdfa/ns/schema#", names);
            this.SetNamespace(description, "pdfaProperty", "http://www.aiim.org/pdfa/ns/property#", names);

            this.SetChildContent(description, "pdfaid:part", this.part, names);
            this.SetChildContent(description, "pdfaid:conformance", this.conformance, names);

            this.GetOrAddChild(description, "pdfaExtension:schemas", names);
        }

        /// <summary>
        /// Leaves the node with xmlns:prefix bound to uri in every case: a missing declaration is
        /// added, and one with a different value is overwritten. node.Attributes must already be
        /// non-null, since it is read before anything is assigned.
        /// </summary>
        private void SetNamespace(XmlNode node, string prefix, string uri, XmlNameCache names)
        {
            var name = names.GetName("xmlns:" + prefix);

            // The branch only writes when the value differs, so an existing matching declaration
            // is left untouched.
            if (node.Attributes.ContainsKey(name))
            {
                var current = node.Attributes[name];

                if (current != uri)
                    node.Attributes[name] = uri;
            }
            else
            {
                node.Attributes[name] = uri;
            }
        }

        /// <summary>
        /// Returns the child that SelectSingleNode finds under parent, or creates, appends and
        /// links a new one with that name, so callers can write into it without checking for null.
        /// </summary>
        private XmlNode GetOrAddChild(XmlNode parent, string name, XmlNameCache names)
        {
            XmlNode owner = parent;
            XmlNode child = owner.SelectSingleNode(name);

            if (child == null)
            {
                child = new XmlNode(names.GetName(name));
                parent.ChildNodes.Add(child);
                child.ParentNode = parent;
            }

            return child;
        }

        /// <summary>
        /// Combines the find-or-create step with setting content, replacing any previous content of
        /// the child.
        /// </summary>
        private XmlNode SetChildContent(XmlNode parent, string name, string content, XmlNameCache names)
        {
            XmlNode child = this.GetOrAddChild(parent, name, names);
            child.Content = content;

            return child;
        }

        /// <summary>
        /// Makes sure the bag under a pdfaExtension:schemas element holds the pdf, xmpMM and pdfaid
        /// schema entries with their property descriptions. Entries are matched by their namespace
        /// URI, so a second call updates the same entries rather than adding copies.
        /// </summary>
        private void UpdateExtensionSchemas(XmlNode schemas, XmlNameCache names)
        {
            XmlNode bag = this.GetOrAddChild(schemas, "rdf:Bag", names);

            this.UpdatePdfSchemaEntry(bag.ChildNodes, names);
            this.UpdateXmpMMSchemaEntry(bag.ChildNodes, names);
            this.UpdatePdfAIdSchemaEntry(bag.ChildNodes, names);
        }

        /// <summary>
        /// The entry is located by its namespace URI, then URI, prefix and schema name are all
        /// rewritten, so a newly added empty entry ends up complete and a found one is brought back
        /// to the expected text.
        /// </summary>
        private void UpdatePdfSchemaEntry(List<XmlNode> items, XmlNameCache names)
        {
            XmlNode schema = this.FindOrAddItem(items, "pdfaSchema:namespaceURI",
                "http://ns.adobe.com/pdf/1.3/", names);

            this.SetChildContent(schema, "pdfaSchema:namespaceURI", "http://ns.adobe.com/pdf/1.3/", names);
            this.SetChildContent(schema, "pdfaSchema:prefix", "pdf", names);
            this.SetChildContent(schema, "pdfaSchema:schema", "Adobe PDF Schema", names);

            XmlNode property = this.GetOrAddChild(schema, "pdfaSchema:property", names);
            XmlNode seq = this.GetOrAddChild(property, "rdf:Seq", names);

            this.UpdatePropertyEntry(seq.ChildNodes, "Trapped", "internal",
                "A name object indicating whether the document has been modified to include trapping information",
                "Text", names);
        }

        private void UpdateXmpMMSchemaEntry(List<XmlNode> items, XmlNameCache names)
        {
            XmlNode schema = this.FindOrAddItem(items, "pdfaSchema:namespaceURI",
                "http://ns.adobe.com/xap/1.0/mm/", names);

            this.SetChildContent(schema, "pdfaSchema:namespaceURI", "http://ns.adobe.com/xap/1.0/mm/", names);
            this.SetChildContent(schema, "pdfaSchema:prefix", "xmpMM", names);
            this.SetChildContent(schema, "pdfaSchema:schema", "XMP Media Management Schema", names);

            XmlNode property = this.GetOrAddChild(schema, "pdfaSchema:property", names);
            XmlNode seq = this.GetOrAddChild(property, "rdf:Seq", names);

            this.UpdatePropertyEntry(seq.ChildNodes, "InstanceID", "internal",
                "UUID based identifier for specific incarnation of a document", "URI", names);
        }

        private void UpdatePdfAIdSchemaEntry(List<XmlNode> items, XmlNameCache names)
        {
            XmlNode schema = this.FindOrAddItem(items, "pdfaSchema:namespaceURI",
                "http://www.aiim.org/pdfa/ns/id/", names);

            this.SetChildContent(schema, "pdfaSchema:namespaceURI", "http://www.aiim.org/pdfa/ns/id/", names);
            this.SetChildContent(schema, "pdfaSchema:prefix", "pdfaid", names);
            this.SetChildContent(schema, "pdfaSchema:schema", "PDF/A ID Schema", names);

            XmlNode property = this.GetOrAddChild(schema, "pdfaSchema:property", names);
            XmlNode seq = this.GetOrAddChild(property, "rdf:Seq", names);

            this.UpdatePropertyEntry(seq.ChildNodes, "part", "internal", "Part of PDF/A standard", "Integer", names);
            this.UpdatePropertyEntry(seq.ChildNodes, "amd", "internal", "Amendment of PDF/A standard", "Text", names);
            this.UpdatePropertyEntry(seq.ChildNodes, "conformance", "internal", "Conformance level of PDF/A standard", "Text", names);
        }

        /// <summary>
        /// Finds a property by its name in a property sequence and rewrites its category,
        /// description, name and value type.
        /// </summary>
        private void UpdatePropertyEntry(List<XmlNode> items, string name, string category, string description,
            string valueType, XmlNameCache names)
        {
            // Writing pdfaProperty:name back below is what lets a newly added entry be matched by
            // this lookup on the next call.
            XmlNode entry = this.FindOrAddItem(items, "pdfaProperty:name", name, names);

            this.SetChildContent(entry, "pdfaProperty:category", category, names);
            this.SetChildContent(entry, "pdfaProperty:description", description, names);
            this.SetChildContent(entry, "pdfaProperty:name", name, names);
            this.SetChildContent(entry, "pdfaProperty:valueType", valueType, names);
        }

        private XmlNode FindOrAddItem(List<XmlNode> items, string childName, string content, XmlNameCache names)
        {
            XmlNode found = null;

            for (int i = 0; i < items.Count; i++)
            {
                XmlNode item = items[i];
                XmlNode child = item.SelectSingleNode(childName);

                // Items lacking the child are skipped rather than treated as a match.
                if (child != null &&
                    child.Content == content)
                {
                    found = items[i];
                    break;
                }
            }

            if (found == null)
            {
                found = this.AddResourceItem(items, names);
            }

            return found;
        }

        /// <summary>
        /// Appends a new rdf:li marked with parseType Resource, so its children are read as
        /// properties of one resource, and returns it for the caller to fill.
        /// </summary>
        private XmlNode AddResourceItem(List<XmlNode> items, XmlNameCache names)
        {
            XmlNode item = new XmlNode(names.GetName("rdf:li"));
            item.Attributes[names.GetName("rdf:parseType")] = "Resource";
            items.Add(item);

            return item;
        }

        #endregion
    }
}
