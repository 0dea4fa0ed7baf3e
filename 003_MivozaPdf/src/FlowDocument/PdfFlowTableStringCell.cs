/*
 * Represents a flow-table cell that holds one text string with a font (default 10-point
 * Helvetica), a brush (default black), and wrap and overflow settings. RebuildContext measures the
 * cell's height for a width. AllocateDeployment uses that measure, or the text engine, to split
 * the cell into a part that fits an available height and a remainder. ReplaceActivity draws the
 * borders and the text into a box. Every split part and every ResolveAssembly result is built by
 * the copy constructor, which makes new margin and border objects from the source's.
 */
using System;using Mivoza.Pdf.Graphics;using Mivoza.Pdf.Graphics.Text;using Mivoza.Pdf.LogicalStructure;namespace Mivoza.Pdf.FlowDocument{public class PdfFlowTableStringCell:PdfFlowTableCell{private string content;private
bool multiline;private bool forceLongWordsWrap;private PdfFlowTableStringCellOverflowMode overflowMode;private PdfBrush color;private PdfFont font;public PdfFlowTableStringCell():this(""){}public PdfFlowTableStringCell(string content):
this(content,false){}public PdfFlowTableStringCell(string content,bool multiline){this.content=content;this.multiline=multiline;overflowMode=PdfFlowTableStringCellOverflowMode.
NoOverflow;font=new PdfStandardFont(PdfStandardFontFace.Helvetica,10);color=new PdfBrush(PdfRgbColor.Black);}public PdfFlowTableStringCell(PdfFlowTableStringCell source){this.
content=source.content;multiline=source.multiline;forceLongWordsWrap=source.forceLongWordsWrap;overflowMode=source.OverflowMode;Background=source.Background;color=
 source.color;font=source.font;InnerMargins=new PdfFlowContentMargins(source.InnerMargins);if(source.Borders!=null){Borders=new PdfFlowContentBorders(source.
Borders);PrintVector=source.PrintVector;}HorizontalAlign=source.HorizontalAlign;SaveQueue=false;VerticalAlign=source.VerticalAlign;DisposeDatabase=false;ColSpan=source.
ColSpan;RowSpan=source.RowSpan;}public string Content{get{return content;}set{content=value;}}public bool Multiline{get{return multiline;}set{multiline=value;}
}public bool ForceLongWordsWrap{get{return forceLongWordsWrap;}set{forceLongWordsWrap=value;}}public PdfFlowTableStringCellOverflowMode OverflowMode{get{return overflowMode;}
// A null Color or Font makes ReplaceActivity skip the text, while its DeleteMethod and
// OrderPackage calls still run. A null Font also makes RebuildContext use the base height.
set{overflowMode=value;}}public PdfBrush Color{get{return color;}set{color=value;}}public PdfFont Font{get{return font;}set{font=value;}}internal
 override PdfFlowTableCell ResolveAssembly(){return new PdfFlowTableStringCell(this);}internal override PdfFlowTableCell ChangeToolbox(){PdfFlowTableStringCell cell=ResolveAssembly()as PdfFlowTableStringCell;cell.content="";
// The height is cached per width. It is recomputed only when the width differs from the last one
// measured, so a repeat call with the same width returns the stored cellHeight.
return cell;}internal override double RebuildContext(double width){if(widthForCellHeight!=width){widthForCellHeight=width;cellHeight=0d;
// Each border adds half its pen width on its own side, and a missing pen adds 0. For example, with
// margins of 2, 1-point pens and font size 10 on a single line, the height is 2 + 2 + 0.5 + 0.5 +
// 10 = 15. Multiline text is instead measured by the text engine within the inner width.
PdfPen topPen=GenerateMemory();double topHalf=topPen!=null?topPen.Width/2:0;PdfPen rightPen=RegisterMemory();double rightHalf=rightPen!=null?rightPen.Width/2:0;PdfPen bottomPen=EditComponent();double bottomHalf=bottomPen!=null?bottomPen.Width/2:0;PdfPen
 leftPen=DisconnectEmulator();double leftHalf=leftPen!=null?leftPen.Width/2:0;if(!string.IsNullOrEmpty(content)&&font!=null){cellHeight=InnerMargins.Top+InnerMargins.Bottom+topHalf+bottomHalf;if(multiline
){cellHeight+=PdfTextEngine.GetStringHeight(content,font,width-InnerMargins.Left-InnerMargins.Right-leftHalf-rightHalf,forceLongWordsWrap);}else{cellHeight+=font.Size;}}else
{cellHeight=base.RebuildContext(width);}}return cellHeight;}internal override PdfFlowTableCell[]AllocateDeployment(double width,double height)
{PdfFlowTableStringCell first=null;PdfFlowTableStringCell second=this;if(multiline){PdfPen topPen=GenerateMemory();double topHalf=topPen!=null?topPen.Width/2:0;PdfPen leftPen=DisconnectEmulator();
// In every branch the first part keeps its top margin and drops its bottom one, and the second
// part drops its top margin. Here the text engine cuts content to what fits the inner width and
// the height less only the top margin and top half pen, since the first part has no bottom margin.
double leftHalf=leftPen!=null?leftPen.Width/2:0;PdfPen rightPen=RegisterMemory();double rightHalf=rightPen!=null?rightPen.Width/2:0;string fittingText=PdfTextEngine.GetStringInBox(content,font,width-InnerMargins
.Left-InnerMargins.Right-leftHalf-rightHalf,height-InnerMargins.Top-topHalf,forceLongWordsWrap);if(fittingText!=""){first=new PdfFlowTableStringCell(this);first.content=fittingText;first.InnerMargins.Bottom=0;first.ColSpan=ColSpan;
// The remainder is taken by length, so the fitting text must be a prefix of content: "abcdef" with
// "abc" fitting leaves "def". If nothing fits, the first part is empty and marked DeleteNetwork. A
// single-line cell never splits its text: a measured height of 15 in an available height of 20
// goes wholly first, while an available height of exactly 15 sends it wholly to the second part.
first.RowSpan=RowSpan;second=new PdfFlowTableStringCell(this);second.content=content.Substring(fittingText.Length);second.InnerMargins.Top=0;second.ColSpan=ColSpan;second.RowSpan=RowSpan;}else{first=new PdfFlowTableStringCell(
this);first.content="";first.InnerMargins.Bottom=0;first.ColSpan=ColSpan;first.RowSpan=RowSpan;first.DeleteNetwork=true;second=new PdfFlowTableStringCell(this);second.InnerMargins.Top=0;second.ColSpan
=ColSpan;second.RowSpan=RowSpan;}}else{double requiredHeight=RebuildContext(width);if(requiredHeight<height&&cellHeight>0){first=new PdfFlowTableStringCell(this);first.InnerMargins.Bottom=0;first.ColSpan
=ColSpan;first.RowSpan=RowSpan;second=new PdfFlowTableStringCell(this);second.content="";second.InnerMargins.Top=0;second.ColSpan=ColSpan;second.RowSpan=RowSpan;second.DeleteNetwork=true;}else{first=new 
PdfFlowTableStringCell(this);first.content="";first.InnerMargins.Bottom=0;first.ColSpan=ColSpan;first.RowSpan=RowSpan;first.DeleteNetwork=true;second=new PdfFlowTableStringCell(this);second.InnerMargins.Top=
0;second.ColSpan=ColSpan;second.RowSpan=RowSpan;}}if(first!=null){first.StructureElement=structureElement;}if(second!=null){second.StructureElement=structureElement;}return new PdfFlowTableCell[
]{first,second};}internal override void ReplaceActivity(PdfGraphics graphics,int index,double x,double y,double width,double height){DeleteMethod(graphics,
index,x,y,width,height);PdfPen topPen=GenerateMemory();double topHalf=topPen!=null?topPen.Width/2:0;PdfPen rightPen=RegisterMemory();double rightHalf=rightPen!=null?rightPen.Width/2:0;PdfPen
 bottomPen=EditComponent();double bottomHalf=bottomPen!=null?bottomPen.Width/2:0;PdfPen leftPen=DisconnectEmulator();double leftHalf=leftPen!=null?leftPen.Width/2:0;OrderPackage(graphics,topPen,rightPen,bottomPen,leftPen,x,y,width,
height);if(overflowMode==PdfFlowTableStringCellOverflowMode.NoOverflow&&!multiline){graphics.SaveGraphicsState();PdfPath clipPath=new PdfPath();clipPath.AddRectangle(x
+leftHalf,y+topHalf,width-leftHalf-rightHalf,height- topHalf-bottomHalf);graphics.SetClip(clipPath);}if(content!=null&&font!=null&&color!=null){PdfStringAppearanceOptions appearance=new PdfStringAppearanceOptions();
// Text starts at the inner top-left corner, and the alignment comes from AllocateNetwork for the
// index. For single-line text, Center and Far move the anchor itself. With x 100, width 80, right
// margin 4 and a 1-point right pen, Center anchors at 140, the cell middle with margins ignored,
// and Far anchors at 175.5.
appearance.Brush=color;appearance.Font=font;PdfStringLayoutOptions layout=new PdfStringLayoutOptions();layout.X=x+InnerMargins.Left+leftHalf;layout.Y=y+InnerMargins.Top+topHalf;PdfGraphicAlign
 horizontalAlign=AllocateNetwork(index);switch(horizontalAlign){case PdfGraphicAlign.Near:layout.HorizontalAlign=PdfStringHorizontalAlign.Left;break;case PdfGraphicAlign.Center:layout.HorizontalAlign=PdfStringHorizontalAlign.
Center;if(!multiline){layout.X=x+width/2;}break;case PdfGraphicAlign.Far:layout.HorizontalAlign=PdfStringHorizontalAlign.Right;if(!multiline){layout.X=x+
width-InnerMargins.Right-rightHalf;}break;}PdfGraphicAlign verticalAlign=ProcessActivator(index);switch(verticalAlign){case PdfGraphicAlign.Near:layout.VerticalAlign=PdfStringVerticalAlign.Top;break;
// Single-line Center anchors at y + height/2, and Far anchors at y + height less the bottom margin
// and bottom half pen.
case PdfGraphicAlign.Center:layout.VerticalAlign=PdfStringVerticalAlign.Middle;if(!multiline){layout.Y=y+height/2;}break;case PdfGraphicAlign.Far:layout.VerticalAlign=PdfStringVerticalAlign
.Bottom;if(!multiline){layout.Y=y+height-InnerMargins.Bottom-bottomHalf;}break;}if(multiline){layout.Width=width-InnerMargins.Left-InnerMargins.Right-leftHalf-rightHalf;layout.Height=
height-InnerMargins.Top-InnerMargins.Bottom-topHalf-bottomHalf;layout.ForceLongWordsWrap=forceLongWordsWrap;}PdfStructureElement element=null;if(structureElement!=null){element=new PdfStructureElement("P");
// A cell with a structure element draws its text into a new P child of that element. The restore
// repeats the test of the save that clipped single-line NoOverflow text inside the half pens,
// which keeps save and restore paired.
structureElement.AppendChild(element);}graphics.DrawString(content,appearance,layout,element);}if(overflowMode==PdfFlowTableStringCellOverflowMode.NoOverflow&&!multiline){graphics.
RestoreGraphicsState();}}}}
