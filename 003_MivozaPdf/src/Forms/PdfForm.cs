/*
 * Wraps the catalog's AcroForm dictionary, keeps that dictionary tree in step with the PdfField
 * objects, and moves field values in and out as FDF, XFDF or plain XML. The constructor finds or
 * creates the form dictionary. NavigateQueue then rebuilds the field collection from its Fields
 * array, binds each widget to the page whose Annots array holds it, and loads the calculation
 * order. OpenStream splices a new field into the tree by matching /T names level by level, and
 * FormatClient detaches a field and prunes containers it leaves empty. Import looks fields up by
 * name and ignores per-field failures, export walks the Fields tree recursively, and FlattenFields
 * ends by swapping in an empty form via SplitMenu.
 */
namespace Mivoza.Pdf.Forms
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.LogicalStructure;
    using Mivoza.Pdf.Pcl;
    using Mivoza.Pdf.Core.Xml;

    /// <summary>
    /// Represents a PDF AcroForm object and provides access to the form fields.
    /// </summary>
    public class PdfForm
    {
        #region PdfForm constructor

        /// <summary>
        /// Initializes a new instance of the PdfForm class.
        /// </summary>
        /// <param name="document">PdfDocument that owns the form.</param>
        /// <param name="catalog">PDF dictionary that holds the form dictionary.</param>
        internal PdfForm(PdfFixedDocument document, PdfCosDictionary catalog)
        {
            this.fixedDocument = document; // here we have the pdf document

            // The cast yields null both when the catalog has no AcroForm entry and when the entry
            // is not a dictionary, and both cases take the creation branch below.
            this.formDictionary = catalog[PdfNames.AcroForm] as PdfCosDictionary;

            if (this.formDictionary == null)
            {
                // A fresh form gets an empty Fields array and is stored back into the catalog, so
                // later reads through the catalog and through this object see the same dictionary.
                this.formDictionary = new PdfCosDictionaryContainer();

                this.formDictionary[PdfNames.Fields] = new PdfCosArray();
                catalog[PdfNames.AcroForm] = this.formDictionary;
            }

            // Both collections receive this form as their owner, so they can reach formDictionary
            // and the document through it.
            this.formFields = new PdfFieldCollection(this);
            this.calculatedFields = new PdfCalculatedFieldCollection(this);
            this.values = new System.Collections.Generic.Dictionary<string, object>();
        }

        #endregion

        internal bool AllocateDrive
        {
            get
            {
                return this.allocateDrive;
            }
            set
            {
                this.allocateDrive = value;
            }
        }

        internal Dictionary<string, object> CopyMenuItem
        {
            get
            {
                return this.values;
            }
            set
            {
                this.values = value;
            }
        }

        /// <summary>
        /// Setting this replaces only the field held here and leaves the catalog's AcroForm entry
        /// as it was; SplitMenu, by contrast, updates both.
        /// </summary>
        internal PdfCosDictionary ListAspect
        {
            get
            {
                return this.formDictionary;
            }
            set
            {
                this.formDictionary = value;
            }
        }

        internal PdfFixedDocument QuoteIcon
        {
            get
            {
                return fixedDocument;
            }
        }

        /// <summary>
        /// Gets the collection of the form fields.
        /// </summary>
        public PdfFieldCollection Fields
        {
            get
            {
                return this.formFields;
            }
        }

        /// <summary>
        /// Gets the collection of the calculated form fields.
        /// </summary>
        public PdfCalculatedFieldCollection CalculatedFields
        {
            get
            {
                return this.calculatedFields;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the form fields should generate their appearance streams.
        /// </summary>
        public bool NeedAppearances
        {
            get
            {
                // A form dictionary with no NeedAppearances key reads as false.
                return this.formDictionary.GetKeyValueAsBool(PdfNames.NeedAppearances, false);
            }

            set
            {
                // Each set stores a new boolean object, replacing whatever entry was there.
                this.formDictionary[PdfNames.NeedAppearances] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// There are two paths. If a field with the same name already exists, the new field's
        /// widgets are moved onto it. Otherwise the new field's dictionary chain from BuildDatabase
        /// is merged into the Fields tree, reusing any containers whose /T names already match.
        /// </summary>
        internal void OpenStream(PdfField field, string name)
        {
            if (this.formFields[name] != null)
            {
                PdfField origField = this.formFields[name];

                // add Kids from the new field
                origField.IncreaseClient();
                field.IncreaseClient();

                // add Annots from the new field
                for (int i = 0; i < field.Widgets.Count; i++)
                {
                    // InsertItem on the widget collection throws for any widget whose Field is
                    // already set, so the link is cleared first. Setting Field does not remove the
                    // widget from field.Widgets, so index i stays valid while the loop runs.
                    field.Widgets[i].Field = null; // prevent exception checking in widget

                    origField.Widgets.Add(field.Widgets[i]);
                }

                // The duplicate field's own dictionaries are not added to the Fields array; only
                // its widgets carry over.
                return;
            }

            // Holds the deepest existing dictionary matched so far and becomes the Parent of the
            // first unmatched path entry.
            PdfCosDictionary parentField = null;
            PdfCosArray fields = this.formDictionary[PdfNames.Fields] as PdfCosArray;

            // The path is matched root-first: entry 0 is compared with the root Fields array, and
            // after each match the search moves into the matched node's Kids, so entry k is
            // compared at depth k.
            List<PdfCosDictionary> fieldPath = field.BuildDatabase;

            // If the top of the path is already a root field, the tree already holds this field
            // and nothing is merged.
            if (fields.IndexOf(fieldPath[0]) == -1)
            {
                for (int partIndex = 0; partIndex < fieldPath.Count; partIndex++)
                {
                    bool found = false;

                    // Both this name and the sibling names below come from the same call with the
                    // same "" fallback, so they are compared on equal terms.
                    string partName = fieldPath[partIndex].EditComponent("/T", "");

                    for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
                    {
                        PdfCosDictionary existingField = fields[fieldIndex] as PdfCosDictionary;
                        string existingName = existingField.EditComponent("/T", "");

                        if (existingName == partName)
                        {
                            found = true;
                            parentField = existingField;
                            fields = parentField[PdfNames.Kids] as PdfCosArray;
                            break;
                        }
                    }

                    if (found)
                    {
                        // Example: the path is A, B, C and the tree already holds A > B > C.
                        // Depths 0 and 1 match and descend, and depth 2 matches C as the last
                        // entry, so C's kids are moved under the existing C. If C were absent at
                        // depth 2, the else branch would attach the new C under B instead.
                        if (partIndex + 1 == fieldPath.Count)
                        {
                            // last member, so we need to delete this from ignore list
                            FunctionDictionary.DeleteDrive(parentField);
                            FunctionDictionary.DeleteDrive(fieldPath[partIndex]);


                            PdfCosArray kidsOrig = parentField[PdfNames.Kids] as PdfCosArray;
                            PdfCosArray kids = fieldPath[partIndex][PdfNames.Kids] as PdfCosArray;

                            for (int j = 0; j < kids.Length; j++)
                            {
                                PdfCosDictionary kidItem = kids[j] as PdfCosDictionary;
                                kidsOrig.Add(kidItem);

                                // Re-pointing Parent lets upward walks such as FormatClient reach
                                // the dictionary that stays in the tree rather than the one being
                                // merged away.
                                kidItem[PdfNames.Parent] = parentField;
                            }
                        }
                    }
                    else
                    {
                        // Now we have to ignore the last container. The last added object is container of other objects
                        if (parentField != null)
                        {
                            // The first unmatched entry hangs below the deepest match. The return
                            // then ends the walk, so later path entries are not visited here.
                            fieldPath[partIndex][PdfNames.Parent] = parentField;
                        }
                        else
                        {
                            // add it as root
                            fieldPath[partIndex][PdfNames.Parent] = null;
                        }

                        fields.Add(fieldPath[partIndex]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the field's dictionary from its parent's Kids, then climbs while each parent is
        /// left with no kids. Example: P at root has the single kid C, and C is removed; P's Kids
        /// becomes empty, so child becomes P and the climb continues from P's Parent. When the
        /// climb stops without a surviving sibling, the last child reached is removed from the root
        /// Fields array.
        /// </summary>
        internal void FormatClient(PdfField field)
        {
            PdfCosDictionary child = field.ToggleSelection;
            PdfCosDictionary parent = child[PdfNames.Parent] as PdfCosDictionary;

            while (parent != null)
            {
                PdfCosArray kids = parent[PdfNames.Kids] as PdfCosArray;

                // A root field whose Parent is the form dictionary, as NavigateQueue sets it,
                // lands here when that dictionary has no Kids array. Child is still set at that
                // point, so it is removed from Fields below.
                if (kids == null)
                {
                    // strange situation
                    break;
                }

                // clear the parent link to pass the recursion check in the Remove method
                child[PdfNames.Parent] = null;

                kids.Remove(child);

                // A sibling remains, so the container is still needed; clearing child keeps the
                // root Fields array untouched.
                if (kids.Length > 0)
                {
                    child = null;
                    break;
                }

                child = parent;

                parent = child[PdfNames.Parent] as PdfCosDictionary;
            }

            // a container left without kids is removed from the root fields
            if (child != null)
            {
                PdfCosArray fields = this.ListAspect[PdfNames.Fields] as PdfCosArray;
                fields.Remove(child);
            }
        }

        /// <summary>
        /// Rebuilds the field objects from the dictionaries and attaches each widget to its page.
        /// It loads calculation order only after the fields exist, then walks the whole tree once
        /// to reset OrderDisk and appearance entries.
        /// </summary>
        internal void NavigateQueue()
        {
            if (this.formDictionary == null)
            {
                return;
            }

            // Existing field objects are dropped before rebuilding so repeated calls don't
            // duplicate entries.
            this.formFields.Clear();

            PdfCosArray fields = this.formDictionary[PdfNames.Fields] as PdfCosArray;

            for (int i = 0; i < fields.Length; i++)
            {
                PdfCosDictionary field = fields[i] as PdfCosDictionary;

                if (field != null && field[PdfNames.Parent] == null)
                {
                    // Root fields with no Parent are pointed at the form dictionary and get
                    // OrderDisk set to false.
                    field[PdfNames.Parent] = this.formDictionary;
                    field.OrderDisk = false;
                }
            }

            if (fields != null)
            {
                // The cleared collection is passed along with the Fields array; the loop below
                // walks whatever formFields then holds.
                FunctionDictionary.GenerateBitmap(fields, this.formFields);
            }

            for (int i = 0; i < this.formFields.Count; i++)
            {
                PdfField field = this.formFields[i];

                field.Form = this;

                // Each widget is located by a linear search through the Annots array of every
                // page, so the cost grows with widgets times pages.
                for (int widgetIndex = 0; widgetIndex < field.Widgets.Count; widgetIndex++)
                {
                    // Stays -1 when no page's Annots holds the widget; such a widget keeps
                    // whatever Page it had.
                    int pageNumber = -1;

                    for (int pageIndex = 0; pageIndex < fixedDocument.Pages.Count; pageIndex++)
                    {
                        PdfCosDictionary pageDictionary = fixedDocument.Pages[pageIndex].ContentStreamContainer;
                        PdfCosArray annots = pageDictionary[PdfNames.Annots] as PdfCosArray;

                        if (annots != null && annots.IndexOf(field.Widgets[widgetIndex].OpenBookmark) != -1)
                        {
                            pageNumber = pageIndex;
                            break;
                        }
                    }

                    if (pageNumber >= 0)
                    {
                        // found widget
                        fixedDocument.Pages[pageNumber].Fields.CopyMenuItem(field);

                        field.Widgets[widgetIndex].Page = fixedDocument.Pages[pageNumber];
                    }
                }
            }

            // Runs after the loop, so every field already has its Form set.
            this.calculatedFields.LoadCalculationOrder();

            fields = this.formDictionary[PdfNames.Fields] as PdfCosArray;
            Dictionary<PdfCosDictionary, bool> serializedObjects = new Dictionary<PdfCosDictionary, bool>();
            // One random seed is drawn per call and shared by every ConnectAspect call in the
            // traversal below.
            Random generator = new Random();
            // The dictionary of visited objects is shared across the whole recursive walk, so a
            // dictionary reachable from several Kids arrays is handled once.
            IncreaseDeployment(fields, false, serializedObjects, generator.Next());
        }

        /// <summary>
        /// Drops all field objects and replaces the AcroForm entry of the file's FormatClient
        /// dictionary with a new form holding an empty Fields array. Old field dictionaries are
        /// then no longer reachable from the form.
        /// </summary>
        internal void SplitMenu()
        {
            this.formFields.Clear();
            this.formDictionary = new PdfCosDictionaryContainer();
            this.formDictionary[PdfNames.Fields] = new PdfCosArray();
            this.fixedDocument.InternalPdfFile.FormatClient[PdfNames.AcroForm] = this.formDictionary;
        }

        /// <summary>
        /// Walks the field tree depth first and, for each field dictionary, sets OrderDisk to
        /// orderDisk. It calls ConnectAspect with the same seed on the field's AP dictionary and on
        /// AP's N subdictionary, and also sets OrderDisk on N. Entries that are not dictionaries
        /// are skipped.
        /// </summary>
        internal void IncreaseDeployment(PdfCosArray fields, bool orderDisk, System.Collections.Generic.Dictionary<PdfCosDictionary, bool> serializedObjects, int seed)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                PdfCosDictionary field = fields[i] as PdfCosDictionary;

                if (field != null && !serializedObjects.ContainsKey(field))
                {
                    field.OrderDisk = orderDisk;
                    // The field is marked before recursing into its Kids, so a Kids chain that
                    // leads back to it stops here instead of recursing forever.
                    serializedObjects[field] = true;

                    // Save kids
                    PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;
                    if (kids != null)
                    {
                        IncreaseDeployment(kids, orderDisk, serializedObjects, seed);
                    }

                    // save appearance streams
                    PdfCosDictionary ap = field[PdfNames.AP] as PdfCosDictionary;
                    if (ap != null)
                    {
                        ap.ConnectAspect(orderDisk, seed);

                        PdfCosDictionary appearanceN = ap[PdfNames.N] as PdfCosDictionary;
                        if (appearanceN != null)
                        {
                            appearanceN.OrderDisk = orderDisk;
                            appearanceN.ConnectAspect(orderDisk, seed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports data from the specified file.
        /// </summary>
        /// <param name="stream">File stream to import data from.</param>
        /// <param name="dataFormat">File format.</param>
        public void ImportData(System.IO.Stream stream, PdfFormDataFormat dataFormat)
        {
            // The three checks are independent; a format matching none of them returns without
            // reading the stream.
            if (dataFormat == PdfFormDataFormat.FDF)
            {
                SolutionProvider helper = SolutionProvider.AllocateDrive(stream);
                ToggleSelection(helper);
            }

            if (dataFormat == PdfFormDataFormat.XFDF)
            {
                FileSite helper = FileSite.CopyMenuItem(stream);
                ToggleSelection(helper);
            }

            if (dataFormat == PdfFormDataFormat.XML)
            {
                ImportXmlData(stream);
            }
        }

        /// <summary>
        /// Each FDF entry is matched to a field by its OpenStream name. Unknown names are skipped,
        /// and any exception thrown while applying one value is swallowed, so the remaining entries
        /// are still applied.
        /// </summary>
        internal void ToggleSelection(SolutionProvider data)
        {
            for (int i = 0; i < data.DetachAspect.Count; i++)
            {
                ToolboxManager fieldData = data.DetachAspect[i];

                PdfField field = this.formFields[fieldData.OpenStream];

                if (field != null)
                {
                    try
                    {
                        field.NavigateQueue(fieldData);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Works like the FDF overload; a null field list from the parsed data means nothing is
        /// applied.
        /// </summary>
        internal void ToggleSelection(FileSite data)
        {
            PackageSite fields = data.AllocateDrive;

            if ((object)fields != null)
            {
                for (int k = 0; k < fields.Count; k++)
                {
                    PdfField field = this.formFields[fields[k].DetachAspect];

                    if (field != null)
                    {
                        try
                        {
                            field.SplitMenu(fields[k]);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void ImportXmlData(System.IO.Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);

            // The root element must be named "fields", which is what ExportXmlData writes.
            if (document.Root.Name.Value != "fields")
            {
                throw new System.ArgumentException("The XML form data stream is not valid");
            }

            ImportXmlNodes(document.Root.ChildNodes);
        }

        /// <summary>
        /// Recurses through the XML tree. A node is treated as a field value only when it has child
        /// elements named "value". Its dotted field name is then built by climbing parents up to
        /// the "fields" root. Example: in fields &gt; a &gt; b with b holding value "x", node a has
        /// no value children and is recursed into, and node b resolves to "a.b" with values ["x"].
        /// </summary>
        private void ImportXmlNodes(System.Collections.Generic.List<XmlNode> nodes)
        {
            XmlName xfdfRefName = new XmlName("xfdf:original");

            for (int i = 0; i < nodes.Count; i++)
            {
                // check fields number
                bool fieldValue = false;
                string val = nodes[i].Content;
                // Without value children, the node's own text becomes the single value.
                string[] values = new string[] { val };

                if (nodes[i].ChildNodes.Count > 0)
                {
                    // check field children
                    List<string> listVal = new List<string>();

                    for (int c = 0; c < nodes[i].ChildNodes.Count; c++)
                    {
                        if (nodes[i].ChildNodes[c].Name.LocalName == "value")
                        {
                            listVal.Add(nodes[i].ChildNodes[c].Content);
                        }
                    }

                    // now if there are value for field, assign them
                    if (listVal.Count > 0)
                    {
                        values = listVal.ToArray();
                        fieldValue = true;
                    }
                }

                // now go backwards to construct path to the field children
                XmlNode parent = nodes[i].ParentNode;
                // Only a node with value children puts its own name at the end; otherwise the name
                // is made from its ancestors alone.
                string fieldName = fieldValue ? nodes[i].Name.LocalName : "";
                while (parent.Name.Value != "fields")
                {
                    if (fieldName.Length > 0)
                    {
                        fieldName = "." + fieldName;
                    }

                    // The xfdf:original attribute carries the real name of a field whose name
                    // could not be an element name; WriteXmlField writes it for names that start
                    // with a digit.
                    if (parent.Attributes.ContainsKey(xfdfRefName))
                    {
                        fieldName = parent.Attributes[xfdfRefName] + fieldName;
                    }
                    else
                    {
                        fieldName = parent.Name.Value + fieldName;
                    }

                    parent = parent.ParentNode;
                }

                PdfField field = this.formFields[fieldName];

                if (field != null)
                {
                    try
                    {
                        // Lookup and apply errors are ignored per node, so one bad field doesn't
                        // stop the rest of the import.
                        field.IncreaseDeployment(values);
                    }
                    catch
                    {
                    }
                }

                // Nodes that already supplied values are not searched further, so their value
                // elements are never treated as fields.
                if (nodes[i].ChildNodes != null && !fieldValue)
                {
                    this.ImportXmlNodes(nodes[i].ChildNodes);
                }
            }
        }

        /// <summary>
        /// Exports data to specified file.
        /// </summary>
        /// <param name="stream">File stream to export data to.</param>
        /// <param name="format">File format.</param>
        /// <param name="pdfFileName">Specifies the file stream associated pdf file name.</param>
        public void ExportData(System.IO.Stream stream, PdfFormDataFormat format, string pdfFileName)
        {
            // As with import, an unmatched format writes nothing to the stream.
            if (format == PdfFormDataFormat.FDF)
            {
                this.ExportFdfData(stream, pdfFileName);
            }

            if (format == PdfFormDataFormat.XFDF)
            {
                this.ExportXfdfData(stream, pdfFileName);
            }

            if (format == PdfFormDataFormat.XML)
            {
                this.ExportXmlData(stream);
            }
        }



        /// <summary>
        /// Writes the header, then object 1 holding the FDF dictionary, then a trailer whose Root
        /// points at object 1. The order matters because the output is a single object between
        /// header and trailer.
        /// </summary>
        private void ExportFdfData(System.IO.Stream stream, string relatedPdfFileName)
        {
            DockingPaneHelper writer = new DockingPaneHelper(1, stream, new PathInvoker(), false);
            writer.FileOffsets = new long[2];

            ControlSerializer.AddToolbar(stream, "%FDF-1.2\n");

            // AcroForm dictionary
            PdfCosDictionaryContainer fdfDict = new PdfCosDictionaryContainer();
            fdfDict.ReplaceActivity(writer, 1);

            PdfCosDictionary formDict = new PdfCosDictionary();
            formDict[PdfNames.F] = new PdfCosString(relatedPdfFileName);

            // Add ID
            PdfCosArray idArray = new PdfCosArray();
            // The same object fills both ID slots, so the original and modified IDs are identical.
            DeploymentProvider ss = new DeploymentProvider(Component.DisconnectServer(this.fixedDocument.ID));
            idArray.Add(ss);
            idArray.Add(ss);
            formDict[PdfNames.ID] = idArray;

            PdfCosArray fields = new PdfCosArray();
            formDict[PdfNames.Fields] = fields;

            // Add Fields
            PdfCosArray cosFields = this.formDictionary[PdfNames.Fields] as PdfCosArray;
            if (cosFields != null)
            {
                for (int i = 0; i < cosFields.Length; i++)
                {
                    PdfCosDictionary cosField = cosFields[i] as PdfCosDictionary;

                    this.AddFdfField(fields, cosField);
                }
            }

            fdfDict[PdfNames.FDF] = formDict;

            fdfDict.ChangeToolbox(writer, 1);

            ControlSerializer.AddToolbar(stream, "trailer\n<</Root 1 0 R>>\n");

            stream.Flush();
        }

        /// <summary>
        /// Copies only T, Kids and V into the FDF tree. A dictionary without T is skipped together
        /// with its whole subtree.
        /// </summary>
        private void AddFdfField(PdfCosArray rootFields, PdfCosDictionary field)
        {
            PdfCosObject fieldName = field[PdfNames.T];

            if (fieldName != null)
            {
                PdfCosDictionary fdfField = new PdfCosDictionary();
                fdfField[PdfNames.T] = fieldName;

                PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;
                if (kids != null)
                {
                    PdfCosArray newKids = new PdfCosArray();
                    fdfField[PdfNames.Kids] = newKids;

                    for (int i = 0; i < kids.Length; i++)
                    {
                        PdfCosDictionary kid = kids[i] as PdfCosDictionary;
                        this.AddFdfField(newKids, kid);
                    }
                }

                if (field[PdfNames.V] != null)
                {
                    fdfField[PdfNames.V] = field[PdfNames.V];
                }

                rootFields.Add(fdfField);
            }
        }

        /// <summary>
        /// Writes an xfdf root with an f element for the PDF name, an ids element and a fields
        /// element holding the recursive field tree. The writer is flushed but not disposed, so the
        /// caller's stream stays open.
        /// </summary>
        private void ExportXfdfData(System.IO.Stream stream, string pdfDocName)
        {
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;

            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, settings);

            writer.WriteStartDocument();

            writer.WriteStartElement("", "xfdf", "http://ns.adobe.com/xfdf/");
            writer.WriteAttributeString("xmlns", "http://ns.adobe.com/xfdf/");

            writer.WriteStartElement("f");
            writer.WriteAttributeString("href", pdfDocName);
            writer.WriteEndElement();

            writer.WriteStartElement("ids");
            string fileId = Component.DisconnectServer(this.fixedDocument.ID);
            // Keeps the characters between the first and the last, so a string of length n gives
            // n-2 characters; at least two characters are needed.
            fileId = fileId.Substring(1, fileId.Length - 2);
            writer.WriteAttributeString("original", fileId);
            writer.WriteAttributeString("modified", fileId);
            writer.WriteEndElement();

            writer.WriteStartElement("fields");

            PdfCosArray fields = this.ListAspect[PdfNames.Fields] as PdfCosArray;
            if (fields != null)
            {
                for (int index = 0; index < fields.Length; index++)
                {
                    PdfCosDictionary field = fields[index] as PdfCosDictionary;
                    this.WriteXfdfField(writer, field);
                }
            }

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.Flush();
        }

        /// <summary>
        /// Emits a field element when the dictionary has a name or has kids, so an unnamed
        /// container still appears with name="". Kids are written before values. An array V gives
        /// one value element per entry, and a string V gives a single value.
        /// </summary>
        private void WriteXfdfField(System.Xml.XmlWriter writer, PdfCosDictionary field)
        {
            string name = field.EditComponent("/T", "");
            string val = field.EditComponent("/V", "");
            PdfCosArray valArray = field[PdfNames.V] as PdfCosArray;
            PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;

            if ((name != "") || kids != null)
            {
                writer.WriteStartElement("field");
                writer.WriteAttributeString("name", name);

                if (kids != null)
                {
                    for (int i = 0; i < kids.Length; i++)
                    {
                        PdfCosDictionary kidField = kids[i] as PdfCosDictionary;
                        this.WriteXfdfField(writer, kidField);
                    }
                }
                if (valArray != null)
                {
                    for (int i = 0; i < valArray.Length; i++)
                    {
                        writer.WriteStartElement("value");
                        writer.WriteString(valArray[i].ToString());
                        writer.WriteEndElement();
                    }
                }
                else if (val != "")
                {
                    // write "value" string
                    writer.WriteStartElement("value");

                    // A value starting with "/" is taken as a name; the slash is dropped and the
                    // rest goes through AspectContext.GenerateBitmap before writing.
                    if (val.StartsWith("/"))
                    {
                        // this is a name
                        val = val.Substring(1);
                        val = AspectContext.GenerateBitmap(val);
                    }

                    writer.WriteString(val);

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The root element is "fields", the name ImportXmlData checks for.
        /// </summary>
        private void ExportXmlData(System.IO.Stream stream)
        {
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;

            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, settings);

            writer.WriteStartDocument();

            writer.WriteStartElement("fields");

            PdfCosArray fields = this.ListAspect[PdfNames.Fields] as PdfCosArray;
            if (fields != null)
            {
                for (int index = 0; index < fields.Length; index++)
                {
                    PdfCosDictionary field = fields[index] as PdfCosDictionary;
                    this.WriteXmlField(writer, field);
                }
            }

            writer.WriteEndElement();

            writer.Flush();
        }

        /// <summary>
        /// Uses the field name as the element name. Unlike the XFDF writer, it skips unnamed
        /// dictionaries together with their kids. A string value is written as element text, while
        /// an array value gives separate value elements.
        /// </summary>
        private void WriteXmlField(System.Xml.XmlWriter writer, PdfCosDictionary field)
        {
            string name = field.EditComponent("/T", "");
            string val = field.EditComponent("/V", "");
            PdfCosArray valArray = field[PdfNames.V] as PdfCosArray;
            PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;

            if (name != "")
            {
                // XML element names cannot begin with a digit, so such fields use a generic
                // element and keep the real name in xfdf:original, which ImportXmlNodes reads
                // back.
                if (char.IsDigit(name[0]))
                {
                    // If name starts with a digit then this means that we need other evaluation
                    writer.WriteStartElement("field");
                    writer.WriteAttributeString("xfdf", "original", "http://ns.adobe.com/xfdf-transition/", name);
                }
                else
                {
                    writer.WriteStartElement(name);
                }

                if (kids != null)
                {
                    for (int i = 0; i < kids.Length; i++)
                    {
                        PdfCosDictionary kidField = kids[i] as PdfCosDictionary;
                        this.WriteXmlField(writer, kidField);
                    }
                }

                if (valArray != null)
                {
                    for (int i = 0; i < valArray.Length; i++)
                    {
                        writer.WriteStartElement("value");
                        writer.WriteString(valArray[i].ToString());
                        writer.WriteEndElement();
                    }
                }
                else if (val != "")
                {
                    if (val.StartsWith("/"))
                    {
                        // name
                        val = val.Substring(1);
                        val = AspectContext.GenerateBitmap(val);
                    }

                    writer.WriteString(val);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Flattens all form fields widgets.
        /// </summary>
        public void FlattenFields()
        {
            // Every page handles its widgets first, while the form dictionary still exists; only
            // then is the form replaced by an empty one.
            for (int i = 0; i < this.fixedDocument.Pages.Count; i++)
            {
                this.fixedDocument.Pages[i].SaveActivator();
            }

            this.SplitMenu();
        }

        /// <summary>
        /// Flattens all field widgets related to specified field.
        /// </summary>
        /// <param name="field">Field to flatten.</param>
        public void FlattenField(PdfField field)
        {
            // Passes no structure element.
            this.FlattenField(field, null);
        }

        /// <summary>
        /// Flattens all field widgets related to specified field.
        /// </summary>
        /// <param name="field">Field to flatten.</param>
        /// <param name="structureElement">Specifies the structure element related to the field.</param>
        public void FlattenField(PdfField field, PdfStructureElement structureElement)
        {
            // Counts down, so if Flatten removes the widget from field.Widgets, the indexes still
            // to be visited stay valid.
            for (int i = field.Widgets.Count - 1; i >= 0; i--)
            {
                field.Widgets[i].Flatten(structureElement);
            }
        }

        /// <summary>
        /// Can be replaced through ListAspect and by SplitMenu, so methods read it at call time
        /// rather than caching it.
        /// </summary>
        private PdfCosDictionary formDictionary = null;

        private bool allocateDrive = false;
        private PdfFixedDocument fixedDocument = null;
        private Dictionary<string, object> values = null;
        private PdfFieldCollection formFields = null;
        private PdfCalculatedFieldCollection calculatedFields;
    }
}
