/*
 * Keeps a running record of the stroke, fill, line, dash, text and transform parameters for a
 * content stream, and writes output for a pen or brush only where it differs from that record. The
 * two EditComponent overloads compare a PdfPen or PdfBrush with the stored values, register color
 * spaces and patterns with the PdfContentStreamContainer, pass the new values to FormConverter
 * with the stream, and then store them. A PdfPatternBrush accepts only pattern colors. A
 * PdfHatchBrush builds a colored tiling pattern and redraws its tile from the current style, pen
 * and background whenever one of them is set.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Content;
using System.ComponentModel;

namespace Mivoza.Pdf.Graphics
{
  /// <summary>
  /// Every stroke and fill parameter has a field here, so the EditComponent methods can skip any
  /// value that matches the last one written. The copy constructor gives an independent snapshot of
  /// the arrays and matrices, while the color spaces, font dictionary and pathVisualObject stay
  /// shared.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class PdfGraphicsState
  {
    /// <summary>
    /// The start state is DeviceGray stroke and fill with a single component of 0, alpha 1, width 1
    /// and miter limit 10. fontSize, fontDictionaryID and fontDictionary are not set, so they stay
    /// 0 and null until assigned.
    /// </summary>
    public PdfGraphicsState()
    {
      strokeColorSpace = new PdfGrayColorSpace();
      strokeColorSpaceID = "/DeviceGray";
      strokePatternColorID = "";
      strokeColor = new double[] { 0 };
      fillColorSpace = new PdfGrayColorSpace();
      fillColorSpaceID = "/DeviceGray";
      fillPatternColorID = "";
      fillColor = new double[] { 0 };
      strokeAlpha = 1;
      fillAlpha = 1;
      lineWidth = 1;
      lineCap = PdfLineCap.Flat;
      lineJoin = PdfLineJoin.Miter;
      dashPhase = 0;
      dashPattern = null;
      miterLimit = 10;
      ctm = new PdfMatrix();
      tm = new PdfMatrix();
      tlm = new PdfMatrix();
      characterSpacing = 0;
      wordSpacing = 0;
      horizontalScaling = 1;
      textLeading = 0;
      textRenderingMode = PdfTextRenderingMode.FillText;
      textRise = 0;
      clipDepth = 0;
      blendMode = PdfBlendMode.Normal;
      registerMemory = "";
      pathVisualObject = null;
    }

    /// <summary>
    /// Arrays are cloned and matrices are rebuilt, so later edits to the source's arrays or
    /// matrices don't show up in this copy. Color spaces, the font dictionary and the path visual
    /// object are copied by reference and stay shared.
    /// </summary>
    public PdfGraphicsState(PdfGraphicsState source)
    {
      strokeColorSpace = source.StrokeColorSpace;
      strokeColorSpaceID = source.StrokeColorSpaceID;
      strokePatternColorID = source.StrokePatternColorID;

      // A null source array is not cloned, so the field here stays null as well and is not given
      // the default constructor's one-component array.
      if (source.StrokeColor != null)
        strokeColor = (double[])source.StrokeColor.Clone();

      fillColorSpace = source.FillColorSpace;
      fillColorSpaceID = source.FillColorSpaceID;
      fillPatternColorID = source.FillPatternColorID;


      if (source.FillColor != null)
        fillColor = (double[])source.FillColor.Clone();

      strokeAlpha = source.StrokeAlpha;
      fillAlpha = source.FillAlpha;
      lineWidth = source.LineWidth;
      lineCap = source.LineCap;
      lineJoin = source.LineJoin;
      dashPhase = source.DashPhase;

      if (source.DashPattern != null)
        dashPattern = (double[])source.DashPattern.Clone();

      miterLimit = source.MiterLimit;
      // Each PdfMatrix is built with new from the source's matrix, so the copy never holds the
      // same matrix object as the source.
      ctm = new PdfMatrix(source.CTM);
      tm = new PdfMatrix(source.Tm);
      tlm = new PdfMatrix(source.Tlm);
      characterSpacing = source.CharacterSpacing;
      wordSpacing = source.WordSpacing;
      horizontalScaling = source.HorizontalScaling;
      textLeading = source.TextLeading;
      textRenderingMode = source.TextRenderingMode;
      textRise = source.TextRise;
      // These font fields are copied even though the default constructor leaves them at 0 and
      // null.
      fontSize = source.FontSize;
      fontDictionaryID = source.FontDictionaryID;
      fontDictionary = source.FontDictionary;
      clipDepth = source.ClipDepth;
      blendMode = source.BlendMode;
      registerMemory = source.RegisterMemory;
      pathVisualObject = source.pathVisualObject;
    }

    /// <summary>
    /// GenerateMemory and RegisterMemory are plain internal accessors. The copy constructor carries
    /// both fields over, and the default constructor starts them at null and "".
    /// </summary>
    internal PdfPathVisualObject GenerateMemory
    {
      get { return pathVisualObject; }
      set { pathVisualObject = value; }
    }

    internal string RegisterMemory
    {
      get { return registerMemory; }
      set { registerMemory = value; }				
    }
	
    private PdfPathVisualObject pathVisualObject;
		
    private string registerMemory;		
		
    /// <summary>
    /// The stroke side (StrokeColor, StrokeColorSpace, the two IDs) and the fill side below are
    /// updated only by the matching EditComponent overload, after it has written the change to the
    /// stream.
    /// </summary>
    public virtual double[] StrokeColor 
	{ 
		get { return strokeColor; } 
		set { strokeColor = value; }
	}
    private double[] strokeColor;
    public PdfColorSpace StrokeColorSpace 
	{ 
		get { return strokeColorSpace; }
		set { strokeColorSpace = value; }
	}
    private PdfColorSpace strokeColorSpace;
    
    public string StrokePatternColorID
    {
        get { return strokePatternColorID; }
        set { strokePatternColorID = value; }
    }
    private string strokePatternColorID;
    
    public string StrokeColorSpaceID 
	{ 
		get { return strokeColorSpaceID; }
		set { strokeColorSpaceID = value; }
    }
    private string strokeColorSpaceID;


    public virtual double[] FillColor 
	{ 
		get { return fillColor; }
		set { fillColor = value; } 
	}
    private double[] fillColor;
    public PdfColorSpace FillColorSpace 
	{
		get { return fillColorSpace; }
		set { fillColorSpace = value; }
	}
    private PdfColorSpace fillColorSpace;
    
    public string FillPatternColorID
    {
        get { return fillPatternColorID; }
        set { fillPatternColorID = value; }
    }
    private string fillPatternColorID;
    
    public string FillColorSpaceID 
	{ 
		get { return fillColorSpaceID; }
		set { fillColorSpaceID = value; }
    }
    private string fillColorSpaceID;

    public double LineWidth 
	{
		get { return lineWidth; }
		set { lineWidth = value; }
	}
    private double lineWidth;
    public double MiterLimit 
	{ 
		get { return miterLimit; }
		set { miterLimit = value; }
    }
    private double miterLimit;
    public PdfLineCap LineCap 
	{ 
		get { return lineCap; }
		set { lineCap = value; }
	}
    private PdfLineCap lineCap;
    public PdfLineJoin LineJoin 
	{ 
		get { return lineJoin; }
		set { lineJoin = value; }
	}
    private PdfLineJoin lineJoin;
    public PdfBlendMode BlendMode 
    { 
        get { return blendMode; } 
        set { blendMode = value; }
    }
    private PdfBlendMode blendMode;
    
    public double StrokeAlpha 
	{ 
		get { return strokeAlpha; } 
		set { strokeAlpha = value; }
	}
    private double strokeAlpha;
    public double FillAlpha 
	{
		get { return fillAlpha; }
		set { fillAlpha = value; }
    }
    private double fillAlpha;
    public double DashPhase 
	{ 
		get { return dashPhase; }
		set { dashPhase = value; }
	}
    private double dashPhase;
    public double[] DashPattern 
	{
		get { return dashPattern; }
		set { dashPattern = value; }
    }
    private double[] dashPattern;
    public PdfMatrix CTM 
	{ 
		get { return ctm; } 
		set { ctm = value; }
	}
    private PdfMatrix ctm;
    public PdfCosDictionary FontDictionary 
	{ 
		get { return fontDictionary; }
		set { fontDictionary = value; }
    }
    private PdfCosDictionary fontDictionary;
    public double FontSize 
	{ 
		get { return fontSize; }
		set { fontSize = value; }
    }
    private double fontSize;
    
    public string FontDictionaryID
    {
        get { return fontDictionaryID; }
        set { fontDictionaryID = value; }
    }
    private string fontDictionaryID;
    
    public PdfMatrix Tm 
	{ 
		get { return tm; }
		set { tm = value; }
    }
    private PdfMatrix tm;
    public PdfMatrix Tlm 
	{ 
		get { return tlm; }
		set { tlm = value; }
	}
    private PdfMatrix tlm;
    public double CharacterSpacing 
	{ 
		get { return characterSpacing; }
		set { characterSpacing = value; }
	}
    private double characterSpacing;
    public double WordSpacing 
	{
		get { return wordSpacing; }
		set { wordSpacing = value; }
    }
    private double wordSpacing;
    public double HorizontalScaling 
	{ 
		get { return horizontalScaling; } 
		set { horizontalScaling = value; }
	}
    private double horizontalScaling;
    public double TextLeading 
	{ 
		get { return textLeading; } 
		set { textLeading = value; }
	}
    private double textLeading;
    public PdfTextRenderingMode TextRenderingMode 
	{ 
		get { return textRenderingMode; }
		set { textRenderingMode = value; }
	}
    private PdfTextRenderingMode textRenderingMode;
    public double TextRise 
	{
		get { return textRise; }
		set { textRise = value; }
	}
    private double textRise;
    public int ClipDepth 
	{ 
		get { return clipDepth; }
		set { clipDepth = value; }
	}
    private int clipDepth;

    /// <summary>
    /// Returns at once for a null pen. The color block runs only when pen.Color is non-null; width,
    /// cap, join and dash are still compared and written even when there is no color. Each value is
    /// written only when it differs from the stored one, so a run of identical pens adds output
    /// only the first time.
    /// </summary>
    internal void EditComponent(Stream stream, PdfPen pen, PdfContentStreamContainer container)
    {
      if (pen == null)
        return;

      if (pen.Color != null)
      {
        string strokeColorSpaceID = "";
        string strokePatternColorID = null;
        double[] uncoloredPatternPaintColor = null;
		
        // A pattern color needs two IDs: one for the color space and one for the pattern itself,
        // which TestPciture returns. Any other color space gets its ID from DeleteNetwork.
        if (pen.Color.ColorSpace.Type == PdfColorSpaceType.Pattern)
        {
          PdfPattern pattern = (pen.Color.ColorSpace as PdfPatternColorSpace).Pattern;
          // An uncolored tiling pattern takes its paint color from the pen, so a PdfPatternPen
          // without UncoloredPatternPaintColor is rejected here. Both color spaces are registered
          // through DeleteNetwork.
          if (pattern is PdfUncoloredTilingPattern)
          {
            PdfPatternPen patternPen = pen as PdfPatternPen;
            if (patternPen.UncoloredPatternPaintColor == null)
              throw new ArgumentException("The pattern pen uses an uncolored pattern but it does not specify a color for painting the pattern.");
            uncoloredPatternPaintColor =
              patternPen.UncoloredPatternPaintColor.ResolveReference;
            string attribute = container.DeleteNetwork(
              patternPen.UncoloredPatternPaintColor.ColorSpace);
            strokeColorSpaceID = container.DeleteNetwork(
              pen.Color.ColorSpace);
            PdfPatternColorSpace patternColorSpace =
              pen.Color.ColorSpace as PdfPatternColorSpace;
            // The name DeleteNetwork returned for the paint color's space is stored at
            // ResolveFunction[1] of the pen's own pattern color space object. This changes that
            // object, not a copy of it.
            patternColorSpace.ResolveFunction[1] = new PdfCosName(attribute);
          }
          else
            strokeColorSpaceID = "/Pattern";
          // Colored and uncolored patterns both reach this line, so strokePatternColorID is
          // non-null exactly when the color space is a pattern, and the three-way choice below
          // depends on that.
          strokePatternColorID = container.TestPciture(pattern);
        }
        else
          strokeColorSpaceID = container.DeleteNetwork(
            pen.Color.ColorSpace);
		
        // The state changes, and anything is written, only when pen.Color.DeployFile(strokeColor)
        // returns false.
        if (!pen.Color.DeployFile(strokeColor))
        {
          // The color-space ID is written through TestSymbol only when the space differs by Equals
          // from the stored one. For example, a gray pen after the default state skips this and
          // goes straight to the color values.
          if (!pen.Color.ColorSpace.Equals(strokeColorSpace))
            FormConverter.TestSymbol(stream,
              strokeColorSpaceID);
          strokeColor = pen.Color.ResolveReference;
          strokeColorSpace = pen.Color.ColorSpace;
		
          // There are three cases. A non-pattern color writes all of its components. A colored
          // pattern writes the pattern ID with null and length 0. An uncolored pattern writes the
          // pattern ID together with the paint color's components, from index 0 through their full
          // length.
          if (strokePatternColorID == null)
            FormConverter.ChangeResource(
              stream, strokeColorSpace, strokeColor, 0,
              strokeColor.Length);
          else if (uncoloredPatternPaintColor == null)
            FormConverter.ResolveAssembly(
              stream, strokeColorSpace, strokePatternColorID, null, 0, 0);
          else
            FormConverter.ResolveAssembly(
              stream, strokeColorSpace, strokePatternColorID,
              uncoloredPatternPaintColor, 0,
              uncoloredPatternPaintColor.Length);
        }
      }

      // Width, cap and join each follow the same pattern: store the new value, then hand it to
      // FormConverter. Cap and join go as their enum's integer value.
      if (pen.Width != lineWidth)
      {
        lineWidth = pen.Width;
        FormConverter.ToggleSelection(stream, lineWidth);
      }
		
      if (pen.LineCap != lineCap)
      {
        lineCap = pen.LineCap;
        FormConverter.BuildDatabase(stream, (int)lineCap);
      }
		
      if (pen.LineJoin != lineJoin)
      {
        lineJoin = pen.LineJoin;
        FormConverter.ResolveReference(stream, (int)lineJoin);
      }
		
      // A dash change is detected when either the offset or the array reference differs.
      if
        ((pen.DashOffset != dashPhase) ||
        (pen.DashPattern != dashPattern))
      {
        dashPhase = pen.DashOffset;
        // The pen's array is cloned, so later changes to it don't alter the recorded dash state.
        dashPattern = pen.DashPattern != null ?
          (double[])pen.DashPattern.Clone() :
          null;
        FormConverter.DeployFile(
          stream, dashPattern, dashPhase);
      }
    }
	
    /// <summary>
    /// Fill counterpart of the pen overload, with the same steps. It returns for a null brush or a
    /// null color and touches only the fill fields, using ResolveFunction, ChangeToolbox and
    /// RebuildContext in place of the stroke calls.
    /// </summary>
    internal void EditComponent(Stream stream, PdfBrush brush, PdfContentStreamContainer container)
    {
      if ((brush == null) || (brush.Color == null))
        return;
		
      string fillColorSpaceID = "";
      string fillPatternColorID = null;
      double[] uncoloredPatternPaintColor = null;
		
      // As on the stroke side, a pattern gives a pattern ID. The colored case uses the literal
      // "/Pattern" ID; the uncolored case registers both color spaces.
      if (brush.Color.ColorSpace.Type == PdfColorSpaceType.Pattern)
      {
        PdfPattern pattern = (brush.Color.ColorSpace as PdfPatternColorSpace).Pattern;
        if (pattern is PdfUncoloredTilingPattern)
        {
          PdfPatternBrush patternBrush = brush as PdfPatternBrush;
          if (patternBrush.UncoloredPatternPaintColor == null)
            throw new ArgumentException("The pattern brush uses an uncolored pattern but it does not specify a color for painting the pattern.");
          uncoloredPatternPaintColor =
            patternBrush.UncoloredPatternPaintColor.ResolveReference;
          string attribute = container.DeleteNetwork(
            patternBrush.UncoloredPatternPaintColor.ColorSpace);
          fillColorSpaceID = container.DeleteNetwork(
            brush.Color.ColorSpace);
          PdfPatternColorSpace patternColorSpace =
            brush.Color.ColorSpace as PdfPatternColorSpace;
          // The paint color's space name goes into slot 1 of the brush's pattern color space
          // object itself.
          patternColorSpace.ResolveFunction[1] = new PdfCosName(attribute);
        }
        else
          fillColorSpaceID = "/Pattern";
        fillPatternColorID = container.TestPciture(pattern);
      }
      else
        fillColorSpaceID = container.DeleteNetwork(brush.Color.ColorSpace);
		
      // Fill state is replaced only when brush.Color.DeployFile(fillColor) returns false, and the
      // space ID is written only when the color space has changed.
      if (!brush.Color.DeployFile(fillColor))
      {
        if (!brush.Color.ColorSpace.Equals(fillColorSpace))
          FormConverter.ResolveFunction(stream, fillColorSpaceID);
        fillColor = brush.Color.ResolveReference;
        fillColorSpace = brush.Color.ColorSpace;
		
        // fillPatternColorID is null only for non-pattern colors, which write their components
        // directly. Pattern colors write the ID, plus paint components when the pattern is
        // uncolored.
        if (fillPatternColorID == null)
          FormConverter.ChangeToolbox(stream, fillColorSpace, fillColor, 0,
            fillColor.Length);
        else if (uncoloredPatternPaintColor == null)
          FormConverter.RebuildContext(
            stream, fillColorSpace, fillPatternColorID, null, 0, 0);
        else
          FormConverter.RebuildContext(
            stream, fillColorSpace, fillPatternColorID, uncoloredPatternPaintColor,
            0, uncoloredPatternPaintColor.Length);
      }
    }
	
    /// <summary>
    /// Returns "" when no font dictionary is set. Otherwise it takes the string EditComponent gives
    /// for /BaseFont and trims its prefix.
    /// </summary>
    internal string DisconnectEmulator()
    {
      string value = "";
      if (fontDictionary != null)
      {
        value = fontDictionary.EditComponent("/BaseFont", "");
        // Everything up to and including the first "+" is removed, which also removes a leading
        // "/". For example, "/AAAAAA+Body" becomes "Body", while "/Body" loses only its slash and
        // becomes "Body".
        int index = value.IndexOf("+");
        if (index >= 0)
          value = value.Substring(index + 1);
        else if (value.StartsWith("/"))
          value = value.Substring(1);
      }
      return value;
    }
  }
	
  /// <summary>
  /// Brush whose color must be a PdfPatternColor. UncoloredPatternPaintColor supplies the paint
  /// color that EditComponent requires when the pattern is an uncolored tiling pattern.
  /// </summary>
  public class PdfPatternBrush : PdfBrush
  {
    public PdfPatternBrush(PdfPatternColor color) : base(color) {}
	
    public override PdfColor Color
    {
      get { return color; }
      set
      {
        // Null gives an ArgumentNullException and a non-pattern color gives an ArgumentException.
        // The type of the pattern inside the color is not checked here.
        if (value == null)
          throw new ArgumentNullException(
            "Color", "Pattern color cannot be null.");
        PdfPatternColor patternColor = value as PdfPatternColor;
        if (patternColor == null)
          throw new ArgumentException("Only a pattern color can be used with a pattern brush.");
        color = value;
      }
    }

    /// <summary>
    /// Null is accepted here, but EditComponent throws later if the brush's pattern is uncolored
    /// and this is still null. A pattern color is refused, because it can't serve as the paint
    /// color.
    /// </summary>
    public PdfColor UncoloredPatternPaintColor
    {
      get { return uncoloredPatternPaintColor; }
      set
      {
        if (value is PdfPatternColor)
          throw new ArgumentException("The paint color for an uncolored pattern cannot be another pattern color.");
        uncoloredPatternPaintColor = value;
      }
    }
    private PdfColor uncoloredPatternPaintColor;
  }
	
  public class PdfHatchBrush : PdfPatternBrush
  {
    /// <summary>
    /// Defaults to a 20 by 20 tile with the Cross style, through the three-argument constructor.
    /// </summary>
    public PdfHatchBrush() : this(20, 20) {}
	
    /// <summary>
    /// this() has already drawn the Cross tile. The Style setter redraws only when the style
    /// differs, so Cross costs one drawing pass and, for example, Vertical costs two.
    /// </summary>
    public PdfHatchBrush(PdfHatchBrushStyle style) : this()
    {
      Style = style;
    }
	
    public PdfHatchBrush(double width, double height)
      : this(width, height, PdfHatchBrushStyle.Cross) {}
	
    /// <summary>
    /// The brush's color wraps a new colored tiling pattern of the given size. Width, Height and
    /// RedrawPattern all reach that pattern by casting back through the color space.
    /// </summary>
    public PdfHatchBrush(double width, double height, PdfHatchBrushStyle style)
      : base(new PdfPatternColor(
        new PdfPatternColorSpace(
        new PdfColoredTilingPattern(width, height))))
    {
      hatchStyle = style;
      hatchPen = new PdfPen(PdfRgbColor.Black, 1);
      backgroundBrush = null;
      // The pen and background must be set before this first redraw, because RedrawPattern reads
      // both.
      RedrawPattern();
    }
	
    public PdfHatchBrushStyle Style
    {
      get { return hatchStyle; }
      set
      {
        // Setting the same style again does nothing, whereas HatchColor and HatchBackgroundColor
        // redraw on every assignment.
        if (hatchStyle != value)
        {
          hatchStyle = value;
          RedrawPattern();
        }
      }
    }
    private PdfHatchBrushStyle hatchStyle;
	
    /// <summary>
    /// A null pen is allowed. RedrawPattern then draws only the background, if there is one.
    /// </summary>
    public PdfPen HatchColor
    {
      get { return hatchPen; }
      set
      {
        hatchPen = value;
        RedrawPattern();
      }
    }
    private PdfPen hatchPen;
	
    public PdfBrush HatchBackgroundColor
    {
      get { return backgroundBrush; }
      set
      {
        backgroundBrush = value;
        RedrawPattern();
      }
    }
    private PdfBrush backgroundBrush;
	
    /// <summary>
    /// Width and Height come from the tiling pattern, not from a field, so they always match the
    /// tile that RedrawPattern draws on.
    /// </summary>
    public double Width
    {
      get
      {
        PdfColoredTilingPattern pattern =
          (color.ColorSpace as PdfPatternColorSpace).Pattern as
          PdfColoredTilingPattern;
        return pattern.Width;
      }
    }
	
    public double Height
    {
      get
      {
        PdfColoredTilingPattern pattern =
          (color.ColorSpace as PdfPatternColorSpace).Pattern as
          PdfColoredTilingPattern;
        return pattern.Height;
      }
    }
	
    /// <summary>
    /// Rebuilds the whole tile on the pattern's own Graphics. The background is painted first so
    /// the hatch marks lie on top of it.
    /// </summary>
    private void RedrawPattern()
    {
      double width = Width;
      double height = Height;
      PdfGraphics graphics =
        ((color.ColorSpace as PdfPatternColorSpace).Pattern as
        PdfColoredTilingPattern).Graphics;
      // Both of these calls run before any drawing on every redraw, so each style change starts
      // from the same preparation step.
      graphics.CheckView();
      graphics.GenerateBitmap.AllocateDeployment();
      // The background rectangle covers the full tile, from (0,0) to (width,height).
      if (backgroundBrush != null)
        graphics.DrawRectangle(backgroundBrush, 0, 0, width, height);
      // The helpers below use hatchPen, which is non-null only inside this branch, and a style
      // with no matching case draws nothing beyond the background.
      if (hatchPen != null)
      {
        switch (hatchStyle)
        {
          case PdfHatchBrushStyle.Cross:
            DrawCross(graphics, width, height);
            break;
          case PdfHatchBrushStyle.DiagonalCross:
            DrawDiagonalCross(graphics, width, height);
            break;
          case PdfHatchBrushStyle.ForwardDiagonal:
            DrawForwardDiagonal(graphics, width, height);
            break;
          case PdfHatchBrushStyle.BackwardDiagonal:
            DrawBackwardDiagonal(graphics, width, height);
            break;
          case PdfHatchBrushStyle.Horizontal:
            DrawHorizontal(graphics, width, height);
            break;
          case PdfHatchBrushStyle.Vertical:
            DrawVertical(graphics, width, height);
            break;
          case PdfHatchBrushStyle.CheckerBoard:
            DrawCheckerBoard(graphics, width, height);
            break;
          case PdfHatchBrushStyle.LargeDiamond:
            DrawDiamond(graphics, 0, 0, width, height);
            break;
          case PdfHatchBrushStyle.SmallDiamond:
            // The small variants use half the tile, offset by a quarter. With the default 20 by 20
            // tile, the shape sits in the box from (5,5) sized 10 by 10.
            DrawDiamond(graphics, width / 4, height / 4, width / 2, height / 2);
            break;
          case PdfHatchBrushStyle.LargeDisc:
            DrawDisc(graphics, 0, 0, width, height);
            break;
          case PdfHatchBrushStyle.SmallDisc:
            DrawDisc(graphics, width / 4, height / 4, width / 2, height / 2);
            break;
          case PdfHatchBrushStyle.LargeCircle:
            DrawCircle(graphics, 0, 0, width, height);
            break;
          case PdfHatchBrushStyle.SmallCircle:
            DrawCircle(graphics, width / 4, height / 4, width / 2, height / 2);
            break;
        }
      }
    }
	
    /// <summary>
    /// Two lines through the tile's center. With a 20 by 20 tile, these are x=10 and y=10, which
    /// join with the lines in neighboring tiles into a grid.
    /// </summary>
    private void DrawCross(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(
        hatchPen, width / 2, 0, width / 2, height);
      graphics.DrawLine(
        hatchPen, 0, height / 2, width, height / 2);
    }
	
    private void DrawDiagonalCross(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(hatchPen, 0, 0, width, height);
      graphics.DrawLine(hatchPen, 0, height, width, 0);
    }
	
    /// <summary>
    /// Three parallel lines with slope -height/width, so stroke ends past the tile edges are still
    /// covered. With a 20 by 20 tile, they are x+y=0, x+y=20 and x+y=40; the outer two pass through
    /// the corners (0,0) and (20,20), so the lines meet across tile edges.
    /// </summary>
    private void DrawForwardDiagonal(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(
        hatchPen, -width, height, width, -height);
      graphics.DrawLine(
        hatchPen, 0, height, width, 0);
      graphics.DrawLine(
        hatchPen, 0, 2 * height, 2 * width, 0);
    }
	
    /// <summary>
    /// The mirror of the forward case. With a 20 by 20 tile, the lines are y=x+20, y=x and y=x-20,
    /// which cover the main diagonal and both corners.
    /// </summary>
    private void DrawBackwardDiagonal(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(hatchPen, -width, 0, width, 2 * height);
      graphics.DrawLine(hatchPen, 0, 0, width, height);
      graphics.DrawLine(
        hatchPen, 0, -height, 2 * width, height);
    }
	
    private void DrawHorizontal(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(
        hatchPen, 0, height / 2, width, height / 2);
    }
	
    private void DrawVertical(PdfGraphics graphics, double width, double height)
    {
      graphics.DrawLine(
        hatchPen, width / 2, 0, width / 2, height);
    }
	
    /// <summary>
    /// Two filled quarter-tile rectangles set diagonally apart. Repeating the tile gives checker
    /// squares of width/2 by height/2.
    /// </summary>
    private void DrawCheckerBoard(PdfGraphics graphics, double width, double height)
    {
      PdfBrush brush = null;
      // The fill uses the pen's color. A pattern color has to be wrapped in a PdfPatternBrush,
      // because that is the brush type that accepts pattern colors.
      PdfPatternColor patternColor =
        hatchPen.Color as PdfPatternColor;
      if (patternColor != null)
        brush = new PdfPatternBrush(patternColor);
      else
        brush = new PdfBrush(hatchPen.Color);
      graphics.DrawRectangle(brush, 0, 0, width / 2, height / 2);
      graphics.DrawRectangle(
        brush, width / 2, height / 2, width / 2, height / 2);
    }
	
    private void DrawDiamond(PdfGraphics graphics, double x, double y, double width, double height)
    {
      PdfBrush brush = null;
      PdfPatternColor patternColor =
        hatchPen.Color as PdfPatternColor;
      if (patternColor != null)
        brush = new PdfPatternBrush(patternColor);
      else
        brush = new PdfBrush(hatchPen.Color);
      PdfPath path = new PdfPath();
      // The four points are the midpoints of the box's edges. LargeDiamond on a 20 by 20 tile
      // gives (0,10), (10,0), (20,10) and (10,20).
      path.StartSubpath(x, y + height / 2);
      path.AddLineTo(x + width / 2, y);
      path.AddLineTo(x + width, y + height / 2);
      path.AddLineTo(x + width / 2, y + height);
      path.CloseSubpath();
      graphics.DrawPath(brush, path);
    }
	
    private void DrawDisc(PdfGraphics graphics, double x, double y, double width, double height)
    {
      PdfBrush brush = null;
      PdfPatternColor patternColor =
        hatchPen.Color as PdfPatternColor;
      if (patternColor != null)
        brush = new PdfPatternBrush(patternColor);
      else
        brush = new PdfBrush(hatchPen.Color);
      // A filled ellipse in the given box, using the pen's color as a brush, as the diamond does.
      graphics.DrawEllipse(brush, x, y, width, height);
    }
	
    private void DrawCircle(PdfGraphics graphics, double x, double y, double width, double height)
    {
      // Unlike DrawDisc, this strokes only the outline with hatchPen and leaves the inside
      // unfilled.
      graphics.DrawEllipse(
        hatchPen, x, y, width, height);
    }
  }
}
