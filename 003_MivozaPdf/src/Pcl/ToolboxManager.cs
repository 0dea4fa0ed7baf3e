/*
 * Reads the form fields of an FDF stream into a flat list of field records. AllocateDrive creates
 * a SolutionProvider, has StreamConverter parse the stream, and walks the /Fields tree of the FDF
 * dictionary depth first. Each leaf gets a dotted full name, its /V value as one string or as a
 * string array, and six flag values. A flag holds long.MaxValue when its key is absent, which is
 * also its initial value. The FDF /F entry is kept as GenerateBitmap.
 */
using Mivoza.Pdf.Core;using Mivoza.Pdf.Core.Cos;namespace Mivoza.Pdf.Pcl{internal class ToolboxManager{private string fieldName;private string fieldValue;private string[] fieldValues;private
 PdfCosArray cosArray;private long fieldFlags=long.MaxValue;private long setFieldFlags=long.MaxValue;private long clearFieldFlags=long.MaxValue;private long annotationFlags
=long.MaxValue;private long setAnnotationFlags=long.MaxValue;private long clearAnnotationFlags=long.MaxValue;internal ToolboxManager(){}internal string OpenStream{get{return fieldName;}
// QuoteIcon sets NavigateQueue when /V is an array and FormatClient otherwise, defaulting to an
// empty string, so one of the two stays null.
set{fieldName=value;}}internal string FormatClient{get{return fieldValue;}set{fieldValue=value;}}internal string[]NavigateQueue{get{return fieldValues;}set{fieldValues
=value;}}internal long SplitMenu{get{return fieldFlags;}set{fieldFlags=value;}}internal long IncreaseDeployment{get{return setFieldFlags;}set{setFieldFlags=value;}}internal
 long ToggleSelection{get{return clearFieldFlags;}set{clearFieldFlags=value;}}internal long BatchBuildView{get{return annotationFlags;}set{annotationFlags=value;}}internal long BuildDatabase
{get{return setAnnotationFlags;}set{setAnnotationFlags=value;}}internal long ResolveReference{get{return clearAnnotationFlags;}set{clearAnnotationFlags=value;}}internal PdfCosArray DeployFile{
get{return cosArray;}set{cosArray=value;}}}internal class ServerDesigner:System.Collections.Generic.List<ToolboxManager>{internal ServerDesigner(){}}internal
 class SolutionProvider{private string fileName;private ServerDesigner fields;private string fileSpec;protected SolutionProvider(){fileName="";fields
=new ServerDesigner();}internal string CheckView{get{return fileName;}set{fileName=value;}}public ServerDesigner DetachAspect{get{return fields;}}internal
 string GenerateBitmap{get{return fileSpec;}}internal static SolutionProvider AllocateDrive(System.IO.Stream stream){return AllocateDrive("",stream);
}internal static SolutionProvider AllocateDrive(string fileName,System.IO.Stream stream){SolutionProvider provider=new SolutionProvider();provider.CheckView=fileName;
// The finally block runs CopyMenuItem whenever fileName is not null, even after a parse error. The
// one-argument overload passes an empty name, so it runs there too.
try{provider.ParseStream(stream);}catch{throw;}finally{if(fileName!=null){provider.CopyMenuItem();}}return provider;}internal void CopyMenuItem(){}private void ParseStream(System.IO.
Stream stream){long position=stream.Position;StreamConverter parser=new StreamConverter(stream);parser.ExitRegistry(position);parser.ResolveFunction();parser.LoadConfig();
// If no FDF dictionary is found, no fields are read and GenerateBitmap stays null. If the FDF
// dictionary has no /F entry, GenerateBitmap becomes an empty string.
parser.RegisterConnection();PdfCosDictionary fdf=parser.EditComponent[PdfNames.FDF]as PdfCosDictionary;if(fdf!=null){PdfCosArray fieldsArray=fdf[PdfNames.Fields]as PdfCosArray;if(fieldsArray!=null){
// Only a provider created with a non-empty file name disposes the stream, so a caller of the
// one-argument overload keeps its stream open. Names are joined with dots, so a kid with /T city
// under the parent address becomes address.city. A node with an empty /Kids array counts as a
// leaf.
QuoteIcon(fieldsArray,"",fields);}}if(fdf!=null){fileSpec=fdf.EditComponent("/F","");}if(this.fileName!=""){stream.Dispose();}}internal void QuoteIcon(PdfCosArray fieldsArray,
string parentName,ServerDesigner fieldList){for(int i=0;i<fieldsArray.Length;i++){PdfCosDictionary fieldDictionary=fieldsArray[i]as PdfCosDictionary;string name=fieldDictionary.EditComponent
("/T","");if(parentName!=""){name=parentName+"."+name;}PdfCosArray kids=fieldDictionary[PdfNames.Kids]as PdfCosArray;bool hasKids=kids!=null&&kids.Length!=0;if(hasKids){QuoteIcon(kids,name,fieldList);}else{ToolboxManager
 field=new ToolboxManager();field.OpenStream=name;PdfCosArray values=fieldDictionary[PdfNames.V]as PdfCosArray;if(values!=null){field.NavigateQueue=new string[values.Length];for(int j=0;j<values.Length;j++){field.NavigateQueue[j]
=values[j].ToString();}}else{field.FormatClient=fieldDictionary.GetKeyValueAsString(PdfNames.V,"");}field.SplitMenu=ReadFlags(fieldDictionary,"/Ff");field.IncreaseDeployment=ReadFlags(
fieldDictionary,"/SetFf");field.ToggleSelection=ReadFlags(fieldDictionary,"/ClrFf");field.BatchBuildView=ReadFlags(fieldDictionary,"/F"
);field.BuildDatabase=ReadFlags(fieldDictionary,"/SetF");field.ResolveReference=ReadFlags(fieldDictionary,"/ClrF");
// The flag is read as a double defaulting to long.MaxValue, and anything at or above that value is
// clamped before the cast. A missing key therefore gives long.MaxValue, and /Ff 2 gives 2.
fieldList.Add(field);}}}private static long ReadFlags(PdfCosDictionary dictionary,string key){double value=dictionary.GenerateMemory(key,(double)long.MaxValue);return value>=(double)long.MaxValue?long.MaxValue:(long)value;}}}
