/*
 * Measures and line-wraps text for a given font. MeasureString takes its width from
 * font.ExitAssembly and its height from font.DeployFile, with no line breaking. WrapString hands
 * the breaking to PcitureAttribute.DetachAspect through a PdfStringLayoutOptions object, then
 * measures each piece the same way. GetStringHeight and GetStringInBox reuse that breaking to
 * compute a total height or to keep only the lines that fit a box.
 */
using System.Collections.Generic;
using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Text
{
   
   public class PdfTextEngine
   {

      internal PdfTextEngine()
      {
      }

      public static PdfSize MeasureString(string s, PdfFont font)
      {
         if (s == null)
            throw new ArgumentNullException("s cannot be null.");

         if (font == null)
            throw new ArgumentNullException("font cannot be null.");

         PdfSize size = new PdfSize();
         size.Width = font.ExitAssembly(s);
         // Height is always a single line's DeployFile, however long the string is; use
         // GetStringHeight for wrapped height.
         size.Height = font.DeployFile;
         return size;
      }

      public static PdfTextLineCollection WrapString(string s, PdfFont font, double width)
      {
         return WrapString(s, font, width, false);
      }

      public static PdfTextLineCollection WrapString(string s, PdfFont font, double width, bool forceLongWordsWrap)
      {
          int i;
          if (s == null)
         throw new ArgumentNullException("s cannot be null.");

      if (font == null)
         throw new ArgumentNullException("font cannot be null.");

      // Only the width is range-checked; zero or negative widths are rejected before any layout
      // work.
      if (width <= 0)
         throw new ArgumentOutOfRangeException("width cannot be less than or equal to 0.");

         var lines = new List<PdfTextLine>();

         PdfStringLayoutOptions options = new PdfStringLayoutOptions();
         options.Width = width;
         options.ForceLongWordsWrap = forceLongWordsWrap;

         List<string> newLines = PcitureAttribute.DetachAspect(s, font, options);
         for (i = 0; i < newLines.Count; i++)
         {
            // Only trailing spaces, CR, LF and tabs are stripped, so the rectangle width excludes
            // them; leading whitespace is kept and measured.
            string currentLineText = newLines[i].TrimEnd(' ', '\r', '\n', '\t');
            // Every rectangle starts at (0, 0); lines are not stacked vertically here, so the
            // caller must position them.
            PdfTextLine currentLine = new PdfTextLine(currentLineText, new PdfVisualRectangle(0, 0, font.ExitAssembly(currentLineText), font.DeployFile));
            lines.Add(currentLine);
         }

         return new PdfTextLineCollection(lines);
      }

      public static double GetStringHeight(string s, PdfFont font, double width)
      {
         return GetStringHeight(s, font, width, false);
      }

      public static double GetStringHeight(string s, PdfFont font, double width, bool forceLongWordsWrap)
      {
         PdfTextLineCollection lines = WrapString(s, font, width, forceLongWordsWrap);
         // Null and width checks happen inside WrapString. For example, 3 wrapped lines with
         // DeployFile 12 give 36.
         return lines.Count * font.DeployFile;
      }

      public static string GetStringInBox(string s, PdfFont font, double width, double height)
      {
         return GetStringInBox(s, font, width, height, false);
      }
      
      public static string GetStringInBox(string s, PdfFont font, double width, double height, bool forceLongWordsWrap)
      {
         if (s == null)
            throw new ArgumentNullException("s cannot be null.");

         if (font == null)
            throw new ArgumentNullException("font cannot be null.");

         if (width <= 0)
            throw new ArgumentOutOfRangeException("width cannot be less than or equal to 0.");

         PdfStringLayoutOptions options = new PdfStringLayoutOptions();
         options.Width = width;
         options.ForceLongWordsWrap = forceLongWordsWrap;

         List<string> newLines = PcitureAttribute.DetachAspect(s, font, options);
         // Integer truncation keeps only whole lines: height 30 and DeployFile 12 give 2 lines,
         // capped by the number of lines produced.
         var lineCount = Math.Min((int) (height/font.DeployFile), newLines.Count);

         var sb = new System.Text.StringBuilder();

         for (var i = 0; i < lineCount; i++)
         {
            // Lines are appended untrimmed and with no separator added, so the only line breaks
            // are those DetachAspect left in each piece.
            sb.Append(newLines[i]);
         }
         
         return sb.ToString();
      }
   }
}
