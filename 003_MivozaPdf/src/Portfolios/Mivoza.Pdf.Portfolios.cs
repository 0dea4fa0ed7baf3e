using System;

namespace Mivoza.Pdf.Portfolios
{
    ///<summary>
    /// Specifies portfolio attribute definition type.
    ///</summary>
    public enum PdfPortfolioAttributeDefinitionType
    {
///<summary>
/// No value.
///</summary>
        NoType = -2,
///<summary>
/// Unknown type.
///</summary>
        Unknown = -1,
///<summary>
/// String.
///</summary>
        String = 0,
///<summary>
/// Date.
///</summary>
        Date = 1,
///<summary>
/// Number.
///</summary>
        Number = 2,
///<summary>
/// File name.
///</summary>
        FileName = 3,
///<summary>
/// Description.
///</summary>
        Description = 4,
///<summary>
/// Modification date.
///</summary>
        ModDate = 5,
///<summary>
/// Creation date.
///</summary>
        CreationDate = 6,
///<summary>
/// File size.
///</summary>
        Size = 7
    }

    ///<summary>
    /// Specifies portfolio display mode.
    ///</summary>
    public enum PdfPortfolioDisplayMode
    {
///<summary>
/// Display details.
///</summary>
        Details = 0,
///<summary>
/// Display as tile.
///</summary>
        Tile = 1,
///<summary>
/// Hidden.
///</summary>
        Hidden = 2
    }
}
