/*
 * Models a list box form field and keeps its single field/widget dictionary in step with the
 * field's settings. The public constructor builds a new dictionary with choice-field and widget
 * entries, an empty option array and a border, registers it and sets a default font on the first
 * widget. The internal constructor wraps an existing dictionary, makes sure it has an option
 * array, registers it only when asked, and then fills the field from it. MultiSelect reads and
 * writes one bit of the flag word. NavigateQueue applies imported data: the selection first, then
 * the base data, then the Sort and CommitOnSelectionChange flags.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Discribes list box field.
	/// </summary>
	public class PdfListBoxField : PdfListField
	{
		/// <summary>
		/// Mask 1 &lt;&lt; 21, tested and changed on the int flag word in MultiSelect.
		/// </summary>
		const int MultiSelectFlag = 2097152;

		/// <summary>
		/// This mask and the next are long because NavigateQueue tests them against 64-bit flag
		/// words.
		/// </summary>
		const long SortFlag = 524288L;

		const long CommitOnSelectionChangeFlag = 67108864L;

		/// <summary>
		/// Initializes new instance of <see cref="PdfListBoxField"/> class.
		/// </summary>
		/// <param name="name">Name of the field.</param>
		public PdfListBoxField(string name)
			: base(name)
		{
			ConnectRegistry(name);

			Type = PdfFieldType.ListBox;
			ToggleSelection[PdfNames.FT] = PdfNames.Ch;
			ToggleSelection[PdfNames.Type] = PdfNames.Annot;
			ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
			ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
			ToggleSelection[PdfNames.F] = new PdfCosNumber(4.0);
			ToggleSelection[PdfNames.T] = new PdfCosString(name);
			// Opt must be an array before any item is added, because PdfListItemCollection casts
			// this entry and inserts into it without a null check.
			ToggleSelection[PdfNames.Opt] = new PdfCosArray();

			var border = new PdfCosDictionary();
			border[PdfNames.S] = PdfNames.S;
			border[PdfNames.W] = new PdfCosNumber(1.0);
			ToggleSelection[PdfNames.BS] = border;

			BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);

			// Widgets[0] is read only after CleanEditor has run.
			CleanEditor();

			// The widget's appearance code returns before drawing any text when Font is null, and
			// it takes its row height from the size: 10 gives a lead of 12.
			Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0);
			Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
		}

		internal PdfListBoxField(string fieldName, PdfCosDictionary fieldDictionary, bool isNewField)
			: base(fieldName)
		{
			Type = PdfFieldType.ListBox;

			// Loaded dictionaries that lack Opt get an empty array, so later item edits have an
			// array to update.
			var opt = fieldDictionary[PdfNames.Opt] as PdfCosArray;
			if (opt == null)
			{
				opt = new PdfCosArray();
				fieldDictionary[PdfNames.Opt] = opt;
			}

			ToggleSelection = fieldDictionary;

			// Fields read from an existing document skip both the name assignment and the
			// registration.
			if (isNewField)
			{
				//Field is new so register and set name.
				name = fieldName;

				//register in acroform
				BatchBuildView = FunctionDictionary.AllocateDrive(ToggleSelection);
			}

			CleanEditor();
			// PopulateField runs only in this constructor, after CleanEditor.
			PopulateField();
		}

		#region public methods and properties
		/// <summary>
		/// Gets or sets a value indicating whether multiple items can be selected.
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				int flags = ResolveReference;
				return (flags & MultiSelectFlag) == MultiSelectFlag;
			}

			set
			{
				// Only this bit changes: from flags 0, true gives 2097152, and false clears it
				// again while leaving every other bit as it was.
				int flags = ResolveReference;

				if (value)
				{
					flags |= MultiSelectFlag;
				}
				else
				{
					flags &= ~MultiSelectFlag;
				}

				ResolveReference = flags;
			}
		}
		#endregion

		#region overriden methods
		internal override void NavigateQueue(ToolboxManager data)
		{
			// ReadOnly is cleared while the selection is assigned and restored afterwards, so
			// importing works even on read-only fields.
			bool allowReset = ReadOnly;
			ReadOnly = false;

			// With no list of values, the single value goes to ResolveFunction. Otherwise each
			// value is looked up, and values that return -1 are dropped: with items a, b, c and
			// values b, x the result is [1]. If nothing matches, SelectedIndexes is left
			// unchanged.
			if (data.NavigateQueue == null)
			{
				ResolveFunction = data.FormatClient;
			}
			else
			{
				var list = new List<int>();
				var index = -1;
				for (int i = 0; i < data.NavigateQueue.Length; i++)
				{
					index = outputHeader.CheckView(data.NavigateQueue[i]);
					if (index != -1)
					{
						list.Add(index);
					}
				}

				if (list.Count > 0)
				{
					SelectedIndexes = list.ToArray();
				}
			}

			ReadOnly = allowReset;

			base.NavigateQueue(data);

			// Int64.MaxValue marks a word as absent. SplitMenu takes priority. Otherwise
			// IncreaseDeployment is applied and then ToggleSelection, so the later word wins.
			// ToggleSelection is read inverted: a value of 524288 there makes Sort false.
			if (data.SplitMenu != Int64.MaxValue)
			{
				Sort = (data.SplitMenu & SortFlag) == SortFlag;
				CommitOnSelectionChange = (data.SplitMenu & CommitOnSelectionChangeFlag) == CommitOnSelectionChangeFlag;
			}
			else
			{
				if (data.IncreaseDeployment != Int64.MaxValue)
				{
					Sort = (data.IncreaseDeployment & SortFlag) == SortFlag;
					CommitOnSelectionChange = (data.IncreaseDeployment & CommitOnSelectionChangeFlag) == CommitOnSelectionChangeFlag;
				}

				if (data.ToggleSelection != Int64.MaxValue)
				{
					Sort = (data.ToggleSelection & SortFlag) != SortFlag;
					CommitOnSelectionChange = (data.ToggleSelection & CommitOnSelectionChangeFlag) != CommitOnSelectionChangeFlag;
				}
			}
		}
		#endregion
	}
}
