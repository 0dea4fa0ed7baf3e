/*
 * Holds one content-stream operator and maps it to its opcode text through a static table shared
 * by all operators. A subclass keeps its own operands, and its RegisterConnection override writes
 * them before calling the base method, which then appends the opcode from the table. ViewFile and
 * ExitLine go the other way: they turn opcode characters or bytes into an operator type number by
 * reading them as base-256 digits, first character most significant.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF content stream operator.
	/// </summary>
	public class PdfContentStreamOperator
	{
		/// <summary>
		/// Filled once by the static constructor and only read after that. A type with no entry
		/// makes OpCode, RegisterConnection and DeployGroup throw KeyNotFoundException.
		/// </summary>
		static Dictionary<PdfContentStreamOperatorType, string> operatorTypeCodeMap = new Dictionary<PdfContentStreamOperatorType, string>();

		/// <summary>
		/// Static constructor.
		/// </summary>
		static PdfContentStreamOperator()
		{
			// The keys are case-sensitive opcode strings, so "b" and "B" are different operators,
			// and "f" and "F" both fill with the nonzero rule.
			operatorTypeCodeMap[PdfContentStreamOperatorType.CloseFillNonZeroStroke] = "b";
			operatorTypeCodeMap[PdfContentStreamOperatorType.FillNonZeroStroke] = "B";
			operatorTypeCodeMap[PdfContentStreamOperatorType.CloseFillEvenOddStroke] = "b*";
			operatorTypeCodeMap[PdfContentStreamOperatorType.FillEvenOddStroke] = "B*";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginMarkedContentPropertyList] = "BDC";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginImage] = "BI";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginMarkedContent] = "BMC";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginText] = "BT";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginCompatibilitySection] = "BX";
			operatorTypeCodeMap[PdfContentStreamOperatorType.CCurveTo] = "c";
			operatorTypeCodeMap[PdfContentStreamOperatorType.ConcatenateMatrix] = "cm";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetFillColorSpace] = "cs";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetStrokeColorSpace] = "CS";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetLineDashPattern] = "d";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetType3GlyphWidth] = "d0";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox] = "d1";
			operatorTypeCodeMap[PdfContentStreamOperatorType.DisplayXObject] = "Do";
			operatorTypeCodeMap[PdfContentStreamOperatorType.DefineMarkedContentPropertyList] = "DP";
			operatorTypeCodeMap[PdfContentStreamOperatorType.EndImage] = "EI";
			operatorTypeCodeMap[PdfContentStreamOperatorType.EndMarkedContent] = "EMC";
			operatorTypeCodeMap[PdfContentStreamOperatorType.EndText] = "ET";
			operatorTypeCodeMap[PdfContentStreamOperatorType.EndCompatibilitySection] = "EX";
			operatorTypeCodeMap[PdfContentStreamOperatorType.FillNonZero] = "f";
			operatorTypeCodeMap[PdfContentStreamOperatorType.FillNonZero2] = "F";
			operatorTypeCodeMap[PdfContentStreamOperatorType.FillOddEven] = "f*";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetGrayFill] = "g";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetGrayStroke] = "G";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetGraphicsState] = "gs";
			operatorTypeCodeMap[PdfContentStreamOperatorType.CloseSubpath] = "h";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetFlatnessTolerance] = "i";
			operatorTypeCodeMap[PdfContentStreamOperatorType.BeginImageData] = "ID";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetLineJoin] = "j";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetLineCap] = "J";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetCmykFill] = "k";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetCmykStroke] = "K";
			operatorTypeCodeMap[PdfContentStreamOperatorType.LineTo] = "l";
			operatorTypeCodeMap[PdfContentStreamOperatorType.MoveTo] = "m";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetMiterLimit] = "M";
			operatorTypeCodeMap[PdfContentStreamOperatorType.DefineMarkedContent] = "MP";
			operatorTypeCodeMap[PdfContentStreamOperatorType.EndPath] = "n";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SaveGraphicsState] = "q";
			operatorTypeCodeMap[PdfContentStreamOperatorType.RestoreGraphicsState] = "Q";
			operatorTypeCodeMap[PdfContentStreamOperatorType.Rectangle] = "re";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetRgbFill] = "rg";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetRgbStroke] = "RG";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetRenderingIntent] = "ri";
			operatorTypeCodeMap[PdfContentStreamOperatorType.CloseStroke] = "s";
			operatorTypeCodeMap[PdfContentStreamOperatorType.Stroke] = "S";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetFillColor] = "sc";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetStrokeColor] = "SC";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetFillColorN] = "scn";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetStrokeColorN] = "SCN";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetShading] = "sh";
			operatorTypeCodeMap[PdfContentStreamOperatorType.MoveStartNextTextLine] = "T*";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetCharacterSpacing] = "Tc";
			operatorTypeCodeMap[PdfContentStreamOperatorType.MoveTextPosition] = "Td";
			operatorTypeCodeMap[PdfContentStreamOperatorType.MoveTextPositionSetLeading] = "TD";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextFontAndSize] = "Tf";
			operatorTypeCodeMap[PdfContentStreamOperatorType.ShowText] = "Tj";
			operatorTypeCodeMap[PdfContentStreamOperatorType.ShowText2] = "TJ";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextLeading] = "TL";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextMatrix] = "Tm";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextRendering] = "Tr";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextRise] = "Ts";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetWordSpacing] = "Tw";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetTextHorizontalScaling] = "Tz";
			operatorTypeCodeMap[PdfContentStreamOperatorType.VCurveTo] = "v";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetLineWidth] = "w";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetClipNonZero] = "W";
			operatorTypeCodeMap[PdfContentStreamOperatorType.SetClipEvenOdd] = "W*";
			operatorTypeCodeMap[PdfContentStreamOperatorType.YCurveTo] = "y";
			operatorTypeCodeMap[PdfContentStreamOperatorType.ShowText3] = "'";
			// The escaped literal is a single double-quote character.
			operatorTypeCodeMap[PdfContentStreamOperatorType.ShowText4] = "\"";
		}

		/// <summary>
		/// Null until the owning container assigns it through the internal setter, and the form
		/// XObject lookup in a subclass depends on it.
		/// </summary>
		private PdfContentStreamContainer context;

		/// <summary>
		/// Writable through the public setter, so changing it alters the opcode that is written
		/// while any subclass operands stay the same.
		/// </summary>
		private PdfContentStreamOperatorType type;

		/// <summary>
		/// Creates a new instance of the content stream operator.
		/// </summary>
		/// <param name="type">Content stream operator type.</param>
		public PdfContentStreamOperator(
			PdfContentStreamOperatorType type)
		{
			this.type = type;
		}

		/// <summary>
		/// Gets the content context in which operator is used.
		/// </summary>
		public
			PdfContentStreamContainer Context
		{
			get { return context; }
			internal set { context = value; }
		}

		/// <summary>
		/// Gets the content stream operator type.
		/// </summary>
		public
			PdfContentStreamOperatorType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Gets the operator PDF OpCode.
		/// </summary>
		public
			string OpCode
		{
			get { return operatorTypeCodeMap[type]; }
		}


		/// <summary>
		/// Writes only the opcode with no trailing separator. Overrides write their operands, each
		/// followed by a space, before calling this.
		/// </summary>
		internal
			virtual
			void RegisterConnection(
			Stream stream)
		{
			ControlSerializer.AddToolbar(stream, operatorTypeCodeMap[type]);
		}

		/// <summary>
		/// Each character is weighted by a power of 256, starting at 1 for the last character. For
		/// example, "cm" is 'm' (109) times 1 plus 'c' (99) times 256, which gives 25453. An empty
		/// name gives 0. The cast gives a named member only if the enum defines that value.
		/// Characters are UTF-16 values and are not limited to one byte. A name longer than four
		/// characters goes past the Int32 range, so the result wraps or throws, depending on
		/// overflow checking.
		/// </summary>
		internal static PdfContentStreamOperatorType ViewFile(string name)
		{
			Int32 result = 0;
			Int32 shift = 1;

			for (int i = name.Length - 1; i >= 0; i--)
			{
				result += (name[i] * shift);
				shift *= 256;
			}

			return (PdfContentStreamOperatorType)result;
		}

		/// <summary>
		/// Gives the same lookup as OpCode without needing an instance, and throws for a type that
		/// has no table entry.
		/// </summary>
		internal static String DeployGroup(PdfContentStreamOperatorType type)
		{
			return operatorTypeCodeMap[type];
		}

		/// <summary>
		/// Uses the same base-256 packing as ViewFile, applied to the first length bytes of cmd.
		/// Each byte adds 0 to 255 at its place, and a length greater than cmd.Length throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal static PdfContentStreamOperatorType ExitLine(byte[] cmd, Int32 length)
		{
			Int32 result = 0;
			Int32 shift = 1;

			for (int i = length - 1; i >= 0; i--)
			{
				result += (cmd[i] * shift);
				shift *= 256;
			}

			return (PdfContentStreamOperatorType)result;
		}
	}
}
