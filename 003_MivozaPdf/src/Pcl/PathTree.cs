/*
 * Builds and writes a dictionary object whose Contents and ByteRange values are placeholders, and
 * records the stream positions where they land. One constructor keeps a PdfDigitalSignature; the
 * other copies an existing dictionary entry by entry and swaps in placeholder Contents and
 * ByteRange values. ChangeToolbox writes the object, fills the FileOffsets entry for its number,
 * and stores the positions around Contents and at ByteRange in the fields read by ResolveAction,
 * SortOutline and OpenBookmark. Those three values are therefore only meaningful after
 * serialization.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;

namespace Mivoza.Pdf.Pcl
{
    internal class PathTree : PdfCosDictionaryContainer
    {
        private PdfDigitalSignature rootCategory;
        private long lastKeywords;
        private long handlerToken;
        private long lineInstance;

        internal PathTree(PdfDigitalSignature currentUserData)
        {
            this.rootCategory = currentUserData;
        }

        internal PathTree(PdfCosDictionary currentUserData)
        {
            string[] a = currentUserData.Keys;

            foreach (string i in a)
            {
                // Each entry is copied through its AllocateDeployment before Contents and
                // ByteRange are overwritten below.
                this[i] = currentUserData[i].AllocateDeployment();
            }

            PdfCosString b = currentUserData[PdfNames.Contents] as PdfCosString;
            if (b != null)
            {
                this[PdfNames.Contents] = new DeploymentProvider(Component.DisconnectServer(b.BinaryValue));
            }
            // The ByteRange value is a fixed-width run of spaces inside brackets, set whether or
            // not the source had one.
            this[PdfNames.ByteRange] = new DeploymentProvider("[                                ]");
        }

        internal long ResolveAction
        {
            get
            {
                return lastKeywords;
            }
            set
            {
                lastKeywords = value;
            }
        }

        internal long SortOutline
        {
            get
            {
                return handlerToken;
            }

            set
            {
                handlerToken = value;
            }
        }

        internal long OpenBookmark
        {
            get
            {
                return lineInstance;
            }
            set
            {
                lineInstance = value;
            }
        }

        internal override void ChangeToolbox(DockingPaneHelper currentUserData, long nameID)
        {
            int a = 4096;
            // Any Contents value set earlier, including the one from the copying constructor, is
            // replaced here by one built from 4096 zero bytes.
            this[PdfNames.Contents] = new DeploymentProvider(Component.DisconnectServer(new byte[a]));

            // The offset is taken before the object header is written, so it points at the object
            // number.
            currentUserData.FileOffsets[this.DisposeDatabase] = currentUserData.InputStream.Position;
            ControlSerializer.GenerateBitmap(currentUserData.InputStream, this.DisposeDatabase);
            ControlSerializer.AddToolbar(currentUserData.InputStream, "0 obj\n");
            ControlSerializer.AddToolbar(currentUserData.InputStream, "<<\n");

            foreach (KeyValuePair<PdfCosName, PdfCosObject> childitem in this.ReduceNode)
            {
                // Values that are dictionary containers are written as 'N 0 R' references using
                // their own object number.
                PdfCosDictionaryContainer dictionary = childitem.Value as PdfCosDictionaryContainer;
                if (dictionary != null)
                {
                    ControlSerializer.AddToolbar(currentUserData.InputStream, childitem.Key.Value + " ");
                    ControlSerializer.GenerateBitmap(currentUserData.InputStream, dictionary.DisposeDatabase);
                    ControlSerializer.AddToolbar(currentUserData.InputStream, "0 R\n");
                }
                else
                {
                    ControlSerializer.AddToolbar(currentUserData.InputStream, childitem.Key.Value + " ");
                    // OpenBookmark gets the position just after the '/ByteRange ' key, where the
                    // value begins; it keeps its old value if the key is absent.
                    if (childitem.Key.Equals(PdfNames.ByteRange)) this.lineInstance = currentUserData.InputStream.Position;

                    // ResolveAction and SortOutline bracket exactly the bytes written for the
                    // Contents value: the start is taken before ChangeToolbox runs and the end
                    // after it.
                    if (childitem.Key.Equals(PdfNames.Contents))
                        this.lastKeywords = currentUserData.InputStream.Position;

                    childitem.Value.ChangeToolbox(currentUserData, nameID);

                    if (childitem.Key.Equals(PdfNames.Contents))
                        this.handlerToken = currentUserData.InputStream.Position;
                    
                }
            }

            ControlSerializer.AddToolbar(currentUserData.InputStream, ">>");
            ControlSerializer.AddToolbar(currentUserData.InputStream, "\nendobj\r\n");
        }
    }
}
