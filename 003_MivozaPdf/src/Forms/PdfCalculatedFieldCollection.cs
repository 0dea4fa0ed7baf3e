/*
 * Keeps a list of form fields in step with the form's /CO calculation order array, so that item i
 * and array entry i both hold the same field's ToggleSelection value. The constructor creates an
 * empty /CO array if the form has none. Inserting, replacing and removing an item edit the array
 * at the same index, and a field already in the list is not inserted again.
 */
using System.Collections.ObjectModel;using Mivoza.Pdf.Core.Cos;namespace Mivoza.Pdf.Forms{public class PdfCalculatedFieldCollection:Collection<PdfField>{private PdfForm
 form;internal PdfCalculatedFieldCollection(PdfForm form){this.form=form;if(form!=null){PdfCosArray calculationOrder=form.ListAspect
[Core.PdfNames.CO]as PdfCosArray;if(calculationOrder==null){calculationOrder=new PdfCosArray();form.ListAspect[Core.PdfNames.CO]=calculationOrder;}}}protected override void InsertItem(int index,PdfField
 newItem){if(base.IndexOf(newItem)==-1){PdfCosArray calculationOrder=form.ListAspect[Core.PdfNames.CO]as PdfCosArray;if(calculationOrder==null){calculationOrder=new PdfCosArray();form.ListAspect
[Core.PdfNames.CO]=calculationOrder;}base.InsertItem(index,newItem);calculationOrder.Insert(index,newItem.ToggleSelection);}}protected override void SetItem(int index,PdfField newItem){base.SetItem(index,
newItem);PdfCosArray calculationOrder=form.ListAspect[Core.PdfNames.CO]as PdfCosArray;if(calculationOrder==null){calculationOrder=new PdfCosArray();form.ListAspect[Core.PdfNames.CO]=calculationOrder;}calculationOrder[index]
=newItem.ToggleSelection;}protected override void RemoveItem(int index){base.RemoveItem(index);PdfCosArray calculationOrder=form.ListAspect[Core.PdfNames.CO]as PdfCosArray;
// RemoveItem expects /CO to exist, while ClearItems drops the /CO entry entirely. The next insert
// or replacement then creates a new array.
calculationOrder.RemoveAt(index);}protected override void ClearItems(){form.ListAspect[Core.PdfNames.CO]=null;base.ClearItems();}
// Takes the loaded fields that the calculation order lists, in its order, without writing /CO again.
internal void LoadCalculationOrder(){PdfCosArray calculationOrder=form.ListAspect[Core.PdfNames.CO]as PdfCosArray;for(int i=0;i<calculationOrder.Length;i++){foreach(PdfField field in form.Fields){if(field.ToggleSelection==calculationOrder[i]){Items.Add(field);}}}}}}
