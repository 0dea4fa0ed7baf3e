using Mivoza.Pdf;
namespace Mivoza.Pdf.PdfFunctions {
///<summary>
///Specifies interpolation mode for PDF functions.
///</summary>
public enum PdfFunctionInterpolationMode {
///<summary>
///Linear interpolation.
///</summary>
Linear = 1,
///<summary>
///Cubic spline interpolation.
///</summary>
CubicSpline = 3}
}
