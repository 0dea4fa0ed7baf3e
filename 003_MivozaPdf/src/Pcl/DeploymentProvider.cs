/*
 * Holds a non-empty raw string as a COS object. It is written out verbatim through
 * ControlSerializer.AddToolbar and matches another instance of the same type only when the two
 * strings are equal.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Pcl
{
        internal class DeploymentProvider : PdfCosObject {
                /// <summary>
                /// Stays null only when the parameterless constructor was used, because the setter
                /// rejects null and empty values.
                /// </summary>
                private string rawValue;

                internal DeploymentProvider() {
                }

                internal DeploymentProvider(string value) {
                        RegisterConnection = value;
                }

                internal string RegisterConnection {
                        get { return rawValue; }
                        set {
                                // Null and empty values are both rejected with
                                // ArgumentNullException, so constructing with an empty string
                                // throws.
                                if (value == null || value.Length == 0) {
                                        throw new ArgumentNullException("Value property cannot be null or empty.");
                                }
                                rawValue = value;
                        }
                }

                public override string ToString() {
                        return rawValue;
                }

                internal override void ChangeToolbox(DockingPaneHelper context, long objectId) {
                        // Writes the raw text without any escaping; objectId is not used.
                        ControlSerializer.AddToolbar(context.InputStream, ToString());
                }

                protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch) {
                        DeploymentProvider cosObject = objectToMatch as DeploymentProvider;
                        if (cosObject == null) {
                                return false;
                        }

                        // The comparison is ordinal, and two instances built without a value both
                        // hold null and so match each other.
                        return cosObject.RegisterConnection == this.RegisterConnection;
                }
        }
}
