/*
 * Wraps one double as a COS number object. It formats the value with the invariant culture and at
 * most nine decimals, and hands it to the serializer as a one-element array. Matching, equality
 * and copying all work on the exact stored value.
 */
namespace Mivoza.Pdf.Core.Cos {
        using System.Globalization;

        public class PdfCosNumber : PdfCosObject {
                private double numberValue;

                public PdfCosNumber() {
                        this.type = PdfCosObjectType.Number;
                }

                public PdfCosNumber(double value)
                        : this() {
                        numberValue = value;
                }

                public double Value {
                        get { return numberValue; }
                        set { this.numberValue = value; }
                }

                /// <summary>
                /// The pattern keeps up to nine fractional digits, drops trailing zeros and uses a
                /// dot separator in every culture: 2.0 gives "2", 1.5 gives "1.5", and 1.0/3 gives
                /// "0.333333333".
                /// </summary>
                public override string ToString() {
                        return this.numberValue.ToString("0.#########", CultureInfo.InvariantCulture);
                }

                internal override void ChangeToolbox(Pcl.DockingPaneHelper context, long objectId) {
                        // The value goes to ControlSerializer.DetachAspect as a one-element array
                        // along with the context's InputStream; objectId is not used here.
                        Pcl.ControlSerializer.DetachAspect(context.InputStream, new double[] { this.numberValue });
                }

                protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch) {
                        PdfCosNumber cosNumber = objectToMatch as PdfCosNumber;

                        if (cosNumber == null) {
                                return false;
                        }

                        // This is an exact double comparison, so values that differ only by
                        // rounding do not match, and NaN never matches, not even itself.
                        return cosNumber.Value == this.Value;
                }

                internal override PdfCosObject AllocateDeployment() {
                        // Returns a new number holding the same value, so later changes to either
                        // object do not affect the other.
                        return new PdfCosNumber(this.numberValue);
                }

                public override bool Equals(object obj) {
                        PdfCosNumber number = obj as PdfCosNumber;
                        if (number == null) {
                                return false;
                        }

                        return this.numberValue == number.Value;
                }

                public override int GetHashCode() {
                        // Hashing the double itself gives objects that compare equal through
                        // Equals the same hash code.
                        return this.numberValue.GetHashCode();
                }
        }
}
