using System;

namespace Mivoza.Pdf.Spatial
{
    ///<summary>
    /// Specifies order in which latitude, longitude and altitude should be read from LPTS array specified in PDF specification 1.7 section 8.6.5.5.
    ///</summary>
    public enum PdfPointDataType
    {
///<summary>
/// LPTS contains latitude data as first value.
///</summary>
        Latitude,
///<summary>
/// LPTS contains longitude data as first value.
///</summary>
        Longitude,
///<summary>
/// LPTS contains altitude data as first value.
///</summary>
        Altitude
    }

    ///<summary>
    /// Specifies the display format for rational numbers specified in PDF specification 1.7 section 8.4.1.
    ///</summary>
    public enum PdfFractionDisplay
    {
///<summary>
/// Rational number should or can be shown using radix character.
///</summary>
        Decimal,
///<summary>
/// Rational number should or can be shown as a fraction.
///</summary>
        Fraction,
///<summary>
/// Rational number should or can be shown as unit rounded down to whole number.
///</summary>
        Round,
///<summary>
/// Rational number should or can be shown as unit truncated to whole number.
///</summary>
        Truncate
    }

    ///<summary>
    /// Specifies the preferred display units of a number as specified in PDF specification 1.7 section 8.4.2.
    ///</summary>
    public enum PdfPreferredDisplayUnit
    {
///<summary>
/// Metres.
///</summary>
        Metre = 1,
///<summary>
/// Kilometres.
///</summary>
        Kilometre = 2,
///<summary>
/// International Feet.
///</summary>
        Foot = 3,
///<summary>
/// US Survey Feet.
///</summary>
        USFoot = 4,
///<summary>
/// Standard Miles.
///</summary>
        Mile = 5,
///<summary>
/// Nautical mile.
///</summary>
        NauticalMile = 6,
///<summary>
/// Metres squared.
///</summary>
        SquareMetre = 101,
///<summary>
/// Hectare.
///</summary>
        Hectare = 102,
///<summary>
/// Kilometres squared.
///</summary>
        SquareKilometre = 103,
///<summary>
/// US Survey Feet squared.
///</summary>
        SquareUSFoot = 104,
///<summary>
/// Acres.
///</summary>
        Acre = 105,
///<summary>
/// Miles squared.
///</summary>
        SquareMile = 106,
///<summary>
/// Angle in degrees.
///</summary>
        Degree = 201,
///<summary>
/// Angle in gradians.
///</summary>
        Grad = 202
    }
}
