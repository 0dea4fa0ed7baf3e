/*
 * Reads an XML form-data stream into a flat list of field names and values. FileSite loads the
 * stream and hands the document to TemplateEditor. TemplateEditor takes the trimmed href of the
 * root's f element and turns the fields element into a tree of DeploymentInvoker entries. It then
 * flattens that tree into one PackageSite whose names are dotted paths.
 */
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Xml;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// One field entry. DetachAspect is the name, GenerateBitmap a single value, AllocateDrive
    /// several values and CopyMenuItem the child entries. The reader fills at most one of these,
    /// after starting the single value as an empty string.
    /// </summary>
    internal class DeploymentInvoker
    {
        private string currentUserData;
        private string nameID;
        private string[] keywordsCount;
        private PackageSite timerCount;

        internal DeploymentInvoker(string currentUserData, string nameID, string[] keywordsCount)
        {
            this.currentUserData = currentUserData;
            this.nameID = nameID;
            this.keywordsCount = keywordsCount;
        }

        internal string DetachAspect
        {
            get { return currentUserData; }
            set { currentUserData = value; }
        }

        internal string GenerateBitmap
        {
            get { return nameID; }
            set { nameID = value; }
        }

        internal string[] AllocateDrive
        {
            get { return keywordsCount; }
            set { keywordsCount = value; }
        }

        internal PackageSite CopyMenuItem
        {
            get { return timerCount; }
            set { timerCount = value; }
        }
    }

    internal sealed class PackageSite : List<DeploymentInvoker>
    {
        internal PackageSite(FileSite currentUserData)
        {
        }
    }

    /// <summary>
    /// Holds the result of one read: GenerateBitmap is the href and AllocateDrive the flattened
    /// field list, both filled by OpenStream.
    /// </summary>
    internal class FileSite
    {
        private string nameID;
        private string keywordsCount;
        private PackageSite timerCount;

        private bool currentUserData = true;

        // Methods

        internal FileSite()
        {
            this.nameID = "";
        }

        internal FileSite(Stream currentUserData)
        {
            this.nameID = "";
            OpenStream(currentUserData);
        }

        internal string DetachAspect
        {
            get { return nameID; }
            set { nameID = value; }
        }

        internal string GenerateBitmap
        {
            get { return keywordsCount; }
        }

        internal PackageSite AllocateDrive
        {
            get { return timerCount; }
        }

        internal static FileSite CopyMenuItem(Stream currentUserData)
        {
            return CopyMenuItem("", currentUserData);
        }

        /// <summary>
        /// Parses the stream into a new FileSite and disposes the stream in finally, on success or
        /// failure, whenever the first argument is non-null. The one-argument overload passes a
        /// non-null string, so it disposes too, while passing null leaves the stream to the caller.
        /// </summary>
        internal static FileSite CopyMenuItem(string currentUserData,Stream nameID)
        {
            FileSite site = new FileSite();
            try
            {
                site.OpenStream(nameID);
                return site;
            }
            finally
            {
                if(currentUserData!=null)
                    nameID.Dispose();
            }
        }

        public void ListAspect()
        {
            this.QuoteIcon(true);
        }

        protected void QuoteIcon(bool currentUserData)
        {
            if (!this.currentUserData && this.nameID != "")
            {
                this.currentUserData = true;
            }
        }

        /// <summary>
        /// Loads the whole XML document, runs TemplateEditor over it, and keeps only its two
        /// results.
        /// </summary>
        protected void OpenStream(Stream currentUserData)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(currentUserData);
            TemplateEditor templateEditor = new TemplateEditor(xmlDocument);
            templateEditor.GenerateBitmap();
            this.timerCount = templateEditor.CheckView;
            this.keywordsCount = templateEditor.DetachAspect;
            xmlDocument = null;
        }
    }

    internal class TemplateEditor
    {
        private XmlDocument currentUserData;
        private PackageSite nameID;
        private string keywordsCount;

        internal TemplateEditor(XmlDocument currentUserData)
        {
            this.currentUserData = currentUserData;
        }

        internal PackageSite CheckView
        {
            get { return nameID; }
        }

        internal string DetachAspect
        {
            get { return keywordsCount; }
        }

        /// <summary>
        /// Both parts are optional. With no f element or no href attribute the href stays null, and
        /// with no fields element the field list stays null rather than empty.
        /// </summary>
        internal void GenerateBitmap()
        {
            XmlNode root = currentUserData.Root;

            XmlNode formNode = root.SelectSingleNode("f");
            XmlName formAttributeName = new XmlName("href");
            if (formNode != null && formNode.Attributes[formAttributeName] != null)
                keywordsCount = formNode.Attributes[formAttributeName].Trim();

            XmlNode fieldsNode = root.SelectSingleNode("fields");
            if (fieldsNode != null)
                nameID = AllocateDrive(fieldsNode.ChildNodes);
        }

        private PackageSite AllocateDrive(List<XmlNode> currentUserData)
        {
            PackageSite site = CopyMenuItem(currentUserData);
            site = ListAspect(site);
            return site;
        }

        /// <summary>
        /// Builds one tree level. Nodes whose name attribute is missing or blank after trimming are
        /// skipped together with their children. A node with field children becomes a branch built
        /// recursively. Otherwise its value children give a single value when there is one and a
        /// values array when there are several, and with none the initial value is kept.
        /// </summary>
        private PackageSite CopyMenuItem(List<XmlNode> currentUserData)
        {
            PackageSite site = new PackageSite(null);
            XmlName nameAttributeName = new XmlName("name");

            for (int i = 0; i < currentUserData.Count; i++)
            {
                string fieldName = "", fieldValue = "";
                XmlNode instance = currentUserData[i];
                if (instance.Attributes[nameAttributeName] != null)
                    fieldName = instance.Attributes[nameAttributeName].Trim();
                if (fieldName.Length > 0)
                {
                    DeploymentInvoker loadedForm = new DeploymentInvoker(fieldName, fieldValue, null);
                    site.Add(loadedForm);

                    var fieldNodes = instance.SelectNodes("field");
                    if (fieldNodes.Count > 0)
                        loadedForm.CopyMenuItem = CopyMenuItem(fieldNodes);
                    else
                    {
                        List<XmlNode> valueNodes = instance.SelectNodes("value");
                        if (valueNodes.Count > 0)
                        {
                            if (valueNodes.Count > 1)
                            {
                                string[] values = new string[valueNodes.Count];
                                for (int j = 0; j < valueNodes.Count; j++)
                                    values[j] = valueNodes[j].Content;
                                loadedForm.AllocateDrive = values;
                            }
                            else
                                loadedForm.GenerateBitmap = valueNodes[0].Content;
                        }
                    }
                }
            }
            
            return site;
        }

        /// <summary>
        /// Flattens the tree into a new list that holds only leaves, each named by its full path.
        /// </summary>
        private PackageSite ListAspect(PackageSite currentUserData)
        {
            PackageSite site = new PackageSite(null);

            for (int i = 0; i < currentUserData.Count; i++)
                this.QuoteIcon(site, currentUserData[i].DetachAspect, currentUserData[i]);

            return site;
        }

        /// <summary>
        /// Walks down branches, adding a dot and the child name at each level, and adds a copy of
        /// each leaf with the full name and its values: a field a holding b holding c yields one
        /// entry named a.b.c. A branch whose children were all skipped has an empty child list, so
        /// it is treated as a leaf.
        /// </summary>
        private void QuoteIcon(PackageSite currentUserData, string nameID, DeploymentInvoker keywordsCount)
        {
            if (keywordsCount.CopyMenuItem != null && keywordsCount.CopyMenuItem.Count > 0)
            {
                for (int i = 0; i < keywordsCount.CopyMenuItem.Count; i++)
                    this.QuoteIcon(currentUserData, nameID + "." + keywordsCount.CopyMenuItem[i].DetachAspect, keywordsCount.CopyMenuItem[i]);
            }
            else
            {
                DeploymentInvoker field = new DeploymentInvoker(nameID, keywordsCount.GenerateBitmap, keywordsCount.AllocateDrive);
                currentUserData.Add(field);
            }
        }
    }
}
