using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;

namespace Mivoza.Pdf.Core.Xml
{
    /// <summary>
    /// Represents a simple xml document.
    /// </summary>
    internal class XmlDocument
    {
        /// <summary>
        /// The root
        /// </summary>
        private XmlNode root;

        /// <summary>
        /// The css
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> css;

        /// <summary>
        /// The in style
        /// </summary>
        private bool inStyle;

        /// <summary>
        /// The name cache.
        /// </summary>
        private XmlNameCache nameCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDocument"/> class.
        /// </summary>
        internal XmlDocument() { }

        /// <summary>
        /// Gets or sets the root node.
        /// </summary>
        internal XmlNode Root
        {
            get
            {
                return root;
            }
            set
            {
                root = value;
            }
        }

        /// <summary>
        /// Gets or sets the css.
        /// </summary>
        internal Dictionary<string, Dictionary<string, string>> Css
        {
            get
            {
                return css;
            }
            set
            {
                css = value;
            }
        }

        /// <summary>
        /// Saves the document to specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        internal void Save(Stream stream)
        {
            // Declaration is written to the stream directly before the XmlWriter is created on the
            // same stream.
            Mivoza.Pdf.Pcl.ControlSerializer.AddToolbar(stream, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = true;
            XmlWriter serializer = XmlWriter.Create(stream, settings);
            root.Save(serializer);
            // Flushes without disposing, so the stream stays open for the caller.
            serializer.Flush();
        }

        /// <summary>
        /// Loads an xml file into the document.
        /// </summary>
        /// <param name="stream">The stream containing xml data.</param>
        internal void Load(Stream stream)
        {
            // Names are shared through the cache during one load so equal names map to one XmlName
            // instance; the cache is dropped at the end.
            nameCache = new XmlNameCache();
            Stack<XmlNode> parentStack = new Stack<XmlNode>();
            XmlReaderSettings readerSetting = new XmlReaderSettings();
            // DTDs are ignored instead of rejected, so documents with a DOCTYPE still load.
            readerSetting.DtdProcessing = DtdProcessing.Ignore;
            XmlReader xmlReader = XmlReader.Create(stream, readerSetting);
            // Positions the reader on the root element; the loop below then reads only the root's
            // descendants.
            this.LoadRootNode(xmlReader);
            parentStack.Push(this.root);

            XmlNode currentNode = null;
            while (xmlReader.Read())
            {
                // The top of the stack is the element that receives any node read in this step.
                currentNode = parentStack.Peek();
                if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    XmlName name = nameCache.GetName(xmlReader.Name);
                    // A non-empty style element is not added to the tree; it only switches on CSS
                    // collection for its CDATA content.
                    if (name.Value == "style" && !xmlReader.IsEmptyElement)
                    {
                        this.inStyle = true;
                    }
                    else
                    {
                        XmlNode newNode = new XmlNode(name);
                        newNode.Document = this;
                        newNode.ParentNode = currentNode;
                        newNode.ChildNodes = new List<XmlNode>();

                        if (xmlReader.HasAttributes)
                        {
                            this.LoadNodeAttributes(xmlReader, newNode);
                        }

                        newNode.UpdateNamespace();

                        currentNode.ChildNodes.Add(newNode);

                        // Empty elements get no EndElement event, so pushing them would leave the
                        // stack unbalanced.
                        if (!xmlReader.IsEmptyElement)
                        {
                            parentStack.Push(newNode);
                        }
                    }
                }
                else if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
                {
                    XmlNode textNode = new XmlNode(nameCache.GetName("text"));
                    textNode.Type = XmlNodeType.Text;
                    textNode.Document = this;
                    textNode.ParentNode = currentNode;
                    // Text is trimmed, so surrounding whitespace is never preserved.
                    textNode.Content = xmlReader.Value.Trim();

                    currentNode.ChildNodes.Add(textNode);
                }
                else if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    // Matches the end of the skipped style element so the stack is not popped for
                    // a node that was never pushed.
                    if (xmlReader.Name == "style")
                    {
                        this.inStyle = false;
                        continue;
                    }

                    parentStack.Pop();
                    // Stops when the root's end tag pops the last entry.
                    if (parentStack.Count == 0)
                        break;
                }
                else if (xmlReader.NodeType == System.Xml.XmlNodeType.CDATA)
                {
                    if (this.inStyle)
                    {
                        if (this.css == null)
                        {
                            this.css = new Dictionary<string, Dictionary<string, string>>();
                        }

                        string value = xmlReader.Value;
                        // Splitting "a{x:1}b{y:2}" on braces gives "a","x:1","b","y:2",""; pairs
                        // at even/odd indexes are selector and body.
                        string[] classes = value.Split(new char[] { '{', '}' });
                        for (int ii = 0; ii < classes.Length - 1; ii += 2)
                        {
                            Dictionary<string, string> attributes = new Dictionary<string, string>();
                            string[] entries = classes[ii + 1].Split(new char[] { ';' });
                            string key;
                            for (int jj = 0; jj < entries.Length; jj++)
                            {
                                string entry = entries[jj];
                                // An entry with a key but no ':' throws on item[1]; values
                                // containing ':' keep only the part before the second ':'.
                                string[] item = entry.Split(new char[] { ':' });
                                key = item[0].Trim();
                                if (key != "")
                                {
                                    attributes[key] = item[1].Trim();
                                }
                            }
                            // A repeated selector replaces the earlier attribute set instead of
                            // merging.
                            this.css[classes[ii].Trim()] = attributes;
                        }
                    }
                }
            }

            nameCache.Clear();
            nameCache = null;
        }

        /// <summary>
        /// Loads the root node from XmlReader and moves the XmlReader forward.
        /// </summary>
        /// <param name="xmlReader">The XmlReader.</param>
        private void LoadRootNode(XmlReader xmlReader)
        {
            System.Xml.XmlNodeType firstNodeType = default(System.Xml.XmlNodeType);
            try
            {
                // The finally block runs even when MoveToContent throws, so reading continues to
                // the first element.
                firstNodeType = xmlReader.MoveToContent();
            }
            finally
            {
                while (firstNodeType != System.Xml.XmlNodeType.Element)
                {
                    // On end of input the loop exits while still not on an element; the name
                    // lookup below then gets an empty name and the XmlName setter throws.
                    if (!xmlReader.Read()) break;
                    firstNodeType = xmlReader.NodeType;
                }
                XmlName name = nameCache.GetName(xmlReader.Name);
                root = new XmlNode(name);

                root.ChildNodes = new List<XmlNode>();
                if (xmlReader.HasAttributes)
                {
                    this.LoadNodeAttributes(xmlReader, root);
                }
            }

            root.UpdateNamespace();
            this.root.Document = this;
        }

        /// <summary>
        /// Loads the node attributes.
        /// </summary>
        /// <param name="xmlReader">The XmlReader.</param>
        /// <param name="node">The node.</param>
        private void LoadNodeAttributes(XmlReader xmlReader, XmlNode node)
        {
            node.Attributes = new Dictionary<XmlName, string>();
            // Attributes with the same name keep the last value.
            while (xmlReader.MoveToNextAttribute())
            {
                XmlName name = nameCache.GetName(xmlReader.Name);
                node.Attributes[name] = xmlReader.Value;
            }

            // Returns the reader from the last attribute to its element so IsEmptyElement and
            // later reads refer to the element.
            xmlReader.MoveToElement();
        }
    }

    /// <summary>
    /// Represents a xml name.
    /// </summary>
    internal class XmlName
    {
        /// <summary>
        /// The value
        /// </summary>
        private string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlName" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        internal XmlName(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        internal string Value
        {
            get
            {
                return value;
            }
            set
            {
                // Null and empty names are rejected, so Prefix, LocalName and hashing never see a
                // null value.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Value");
                }

                this.value = value;
            }
        }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        internal string Prefix
        {
            get
            {
                string prefix = "";

                // Only the first ':' separates prefix and local name; "a:b:c" gives prefix "a" and
                // local name "b:c".
                int ns = this.value.IndexOf(":");
                if (ns != -1)
                {
                    prefix = this.value.Substring(0, ns);
                }

                return prefix;
            }
        }

        /// <summary>
        /// Gets the local name.
        /// </summary>
        internal string LocalName
        {
            get
            {
                string localName = value;

                int ns = this.value.IndexOf(":");
                if (ns != -1)
                {
                    localName = this.value.Substring(ns + 1);
                }

                return localName;
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashing and equality use the full ordinal string, so names are usable as dictionary
            // keys and compare by value, not by instance.
            return this.value.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj)
        {
            bool isEqual = false;

            XmlName other = obj as XmlName;
            if (other != null)
            {
                isEqual = this.value.Equals(other.Value);
            }

            return isEqual;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.value;
        }
    }

    /// <summary>
    /// Represents a cache for xml names. The instance of class is NOT thread safe.
    /// </summary>
    internal class XmlNameCache
    {
        /// <summary>
        /// The cache
        /// </summary>
        Dictionary<string, XmlName> cache;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlNameCache" /> class.
        /// </summary>
        internal XmlNameCache()
        {
            this.cache = new Dictionary<string, XmlName>();
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        internal XmlName GetName(string name)
        {
            XmlName xmlName = null;

            // Repeated names return the same instance; not thread safe.
            if (this.cache.ContainsKey(name))
            {
                xmlName = this.cache[name];
            }
            else
            {
                xmlName = new XmlName(name);
                this.cache[name] = xmlName;
            }

            return xmlName;
        }

        /// <summary>
        /// Clears cache.
        /// </summary>
        internal void Clear()
        {
            this.cache.Clear();
        }
    }

    /// <summary>
    /// Represents a xml node.
    /// </summary>
    internal class XmlNode
    {
        /// <summary>
        /// The document.
        /// </summary>
        private XmlDocument document;

        /// <summary>
        /// The name
        /// </summary>
        private XmlName name;

        /// <summary>
        /// The type
        /// </summary>
        private XmlNodeType type;

        /// <summary>
        /// The text
        /// </summary>
        private string content;

        /// <summary>
        /// The xml namespace.
        /// </summary>
        private XmlName xmlNamespace;
        
        /// <summary>
        /// The attributes
        /// </summary>
        private Dictionary<XmlName, string> attributes;

        /// <summary>
        /// The style
        /// </summary>
        private Dictionary<string, string> style;

        /// <summary>
        /// The parent node
        /// </summary>
        private XmlNode parentNode;

        /// <summary>
        /// The child nodes
        /// </summary>
        private List<XmlNode> childNodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlNode" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        internal XmlNode(XmlName name)
        {
            this.Name = name;
            this.childNodes = new List<XmlNode>();
            this.type = XmlNodeType.Element;
        }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        internal XmlDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                document = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        internal XmlName Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Name");
                }

                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        internal XmlNodeType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        internal string Content
        {
            get
            {
                // Text nodes keep their own content; element nodes read and write the first text
                // child instead.
                if (this.type == XmlNodeType.Text)
                {
                    return this.content;
                }
                else
                {
                    string result = "";

                    int i;
                    for (i = 0; i < this.childNodes.Count; i++)
                    {
                        if (this.childNodes[i].Type == XmlNodeType.Text)
                        {
                            // Only the first text child is returned; later text children are
                            // ignored.
                            result = this.childNodes[i].Content;
                            break;
                        }
                    }

                    return result;
                }
            }
            set
            {
                if (this.type == XmlNodeType.Text)
                {
                    this.content = value;
                }
                else
                {
                    XmlNode valueNode = null;

                    int i;
                    for (i = 0; i < this.childNodes.Count; i++)
                    {
                        if (this.childNodes[i].Type == XmlNodeType.Text)
                        {
                            valueNode = this.childNodes[i];
                            break;
                        }
                    }

                    // A text child is created on first assignment so an element with no text can
                    // still receive content.
                    if (valueNode == null)
                    {
                        valueNode = new XmlNode(new XmlName("text"));
                        valueNode.Type = XmlNodeType.Text;
                        valueNode.Document = document;
                        this.childNodes.Add(valueNode);
                    }

                    valueNode.Content = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the xml namespace.
        /// </summary>
        internal XmlName XmlNamespace
        {
            get
            {
                return this.xmlNamespace;
            }
            set
            {
                this.xmlNamespace = value;
            }
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        internal Dictionary<XmlName, string> Attributes
        {
            get
            {
                // Created on demand, so the getter never returns null; this also makes the null
                // checks in callers always true once read.
                if (this.attributes == null)
                {
                    this.attributes = new Dictionary<XmlName, string>();
                }

                return this.attributes;
            }
            set
            {
                attributes = value;
            }
        }

        /// <summary>
        /// Gets the style.
        /// </summary>
        internal Dictionary<string, string> Style
        {
            get
            {
                // Parsed once and cached; later changes to the style attribute are not reflected.
                // Returns null when there is no style attribute.
                if (this.style == null && this.attributes != null)
                {
                    string value = null;
                    if (this.attributes.TryGetValue(new XmlName("style"), out value))
                    {
                        this.style = new Dictionary<string, string>();
                        string[] annotations = value.Split(new char[] { ';' });
                        string key = "";
                        for (int ii = 0; ii < annotations.Length; ii++)
                        {
                            string anno = annotations[ii];
                            string[] entry = anno.Split(new char[] { ':' });
                            key = entry[0].Trim();
                            if (key != "")
                            {
                                // An entry with a key but no ':' throws on entry[1].
                                this.style[key] = entry[1].Trim();
                            }
                        }
                    }
                }

                return style;
            }
        }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        internal XmlNode ParentNode
        {
            get
            {
                return parentNode;
            }
            set
            {
                parentNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the child nodes.
        /// </summary>
        internal List<XmlNode> ChildNodes
        {
            get
            {
                return childNodes;
            }
            set
            {
                childNodes = value;
            }
        }

        /// <summary>
        /// Updates the xml namespace from the namespace declaration matching the name prefix.
        /// </summary>
        internal void UpdateNamespace()
        {
            // An unprefixed element has prefix "" and takes its namespace from a default "xmlns"
            // declaration.
            string prefix = this.Name.Prefix;
            if (this.attributes != null)
            {
                foreach (KeyValuePair<XmlName, string> annotationEntry in this.attributes)
                {
                    if (prefix == "" ? annotationEntry.Key.Value == "xmlns"
                        : annotationEntry.Key.Prefix == "xmlns" && annotationEntry.Key.LocalName == prefix)
                    {
                        // Stores the declaring attribute's name; Save later reads its value from
                        // the attributes to get the namespace URI.
                        xmlNamespace = annotationEntry.Key;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first node matching the path.
        /// </summary>
        internal XmlNode SelectSingleNode(params string[] nodePath)
        {
            List<XmlNode> selectedNodes = SelectNodes(nodePath);

            if (selectedNodes.Count > 0)
            {
                return selectedNodes[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Selects the first node matching the path.
        /// </summary>
        internal XmlNode SelectSingleNode(string path, string attributeName, string attributeValue)
        {
            XmlNode returnNode = null;
            string[] nodePath = path.Split(new char[] { '/' });
            List<XmlNode> selectedNodes = SelectNodes(nodePath);

            if (attributeName == null)
            {
                returnNode = selectedNodes.Count > 0 ? selectedNodes[0] : null;
            }
            else
            {
                XmlName newName = new XmlName(attributeName);
                for (int ii = 0; ii < selectedNodes.Count; ii++)
                {
                    if (selectedNodes[ii].Attributes != null
                        && selectedNodes[ii].Attributes.ContainsKey(newName))
                    {
                        if (attributeValue == null || selectedNodes[ii].Attributes[newName] == attributeValue)
                        {
                            returnNode = selectedNodes[ii];
                            break;
                        }
                    }
                }
            }

            return returnNode;
        }

        /// <summary>
        /// Selects nodes matching the path.
        /// </summary>
        internal List<XmlNode> SelectNodes(params string[] nodePath)
        {
            List<XmlNode> startNodes = new List<XmlNode>();
            startNodes.Add(this);
            List<XmlNode> currentNodes = new List<XmlNode>();
            for (int ii = 0; ii < nodePath.Length; ii++)
            {
                for (int jj = 0; jj < startNodes.Count; jj++)
                {
                    for (int kk = 0; kk < startNodes[jj].ChildNodes.Count; kk++)
                    {
                        // Matches each path step against the full name, prefix included, one level
                        // per step.
                        if (startNodes[jj].ChildNodes[kk].Name.Value == nodePath[ii])
                        {
                            currentNodes.Add(startNodes[jj].ChildNodes[kk]);
                        }
                    }
                }

                // Returns an empty list as soon as a step matches nothing.
                if (currentNodes.Count == 0)
                    break;
                
                // The last step's matches are kept as the result instead of becoming the next
                // start set; an empty path returns an empty list.
                if(ii != nodePath.Length -1)
                {
                    startNodes = currentNodes;
                    currentNodes = new List<XmlNode>();
                }
            }

            return currentNodes;
        }

        /// <summary>
        /// Saves node to specified wrtiter.
        /// </summary>
        /// <param name="xtw">The xtw.</param>
        internal virtual void Save(XmlWriter xtw)
        {
            if (this.type == XmlNodeType.Element)
            {
                int nsIndex = this.name.Value.IndexOf(':');
                if (nsIndex != -1)
                {
                    string localName = this.name.Prefix;
                    string localPart = this.name.LocalName;
                    if (this.xmlNamespace != null)
                    {
                        // The declaring xmlns attribute must be on this same node, since the name
                        // was found there by UpdateNamespace.
                        string nsValue = this.attributes[this.xmlNamespace];
                        xtw.WriteStartElement(localName, localPart, nsValue);
                    }
                    else
                    {
                        string nsValue = "";

                        XmlName newName = new XmlName("xmlns:" + localName);
                        // Without a local declaration, the nearest ancestor declaring the prefix
                        // supplies the namespace; none found writes an empty namespace.
                        for (XmlNode currentNode = this.parentNode; currentNode != null; currentNode = currentNode.parentNode)
                        {
                            if (currentNode.Attributes != null
                                && currentNode.Attributes.ContainsKey(newName))
                            {
                                nsValue = currentNode.Attributes[newName];
                                break;
                            }
                        }

                        xtw.WriteStartElement(localName, localPart, nsValue);
                    }
                }
                else if (this.xmlNamespace != null)
                {
                    xtw.WriteStartElement(this.name.Value, this.attributes[this.xmlNamespace]);
                }
                else
                {
                    xtw.WriteStartElement(this.name.Value);
                }

                if (this.attributes != null)
                {
                    foreach (KeyValuePair<XmlName, string> attEntry in this.attributes)
                    {
                        // Skips the declaration already emitted by WriteStartElement, so it is not
                        // written twice.
                        if (xmlNamespace == null || attEntry.Key != xmlNamespace)
                        {
                            nsIndex = attEntry.Key.Value.IndexOf(':');
                            if (nsIndex != -1)
                            {
                                string localName = attEntry.Key.Value.Substring(0, nsIndex);
                                string localPart = attEntry.Key.Value.Substring(nsIndex + 1);

                                // Prefixed attributes are written with a null namespace, leaving
                                // the writer to resolve the prefix from declarations in scope.
                                xtw.WriteAttributeString(localName, localPart, null, attEntry.Value);
                            }
                            else
                            {
                                xtw.WriteAttributeString(attEntry.Key.Value, attEntry.Value);
                            }
                        }
                    }
                }
            }

            // Only text nodes set this field; element content lives in text children.
            if (!string.IsNullOrEmpty(content))
            {
                xtw.WriteString(content);
            }

            for (int ii = 0; ii < this.childNodes.Count; ii++)
            {
                childNodes[ii].Save(xtw);
            }

            if (this.type == XmlNodeType.Element)
            {
                xtw.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (this.type == XmlNodeType.Element)
            {
                return this.name.Value;
            }
            else
            {
                return this.content;
            }
        }
    }

    /// <summary>
    /// Represents raw node
    /// </summary>
    internal class XmlRawNode : XmlNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlRawNode"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        internal XmlRawNode(string content) : base (new XmlName("raw"))
        {
            this.Content = content;
        }

        /// <summary>
        /// Saves new instance of the <see cref="T:XmlRawNode"/> class to specified <see cref="T:XmlWriter"/>.
        /// </summary>
        /// <param name="xtw">The <see cref="T:XmlWriter"/>.</param>
        internal override void Save(XmlWriter xtw)
        {
            // Writes the content unescaped, bypassing the writer's checks; content must already be
            // well-formed.
            xtw.WriteRaw(this.Content);
        }
    }
}
