/*
 * Builds the normal appearance stream for a list box widget from its rectangle, rotation, font and
 * the field's items and selection. It sizes the appearance, swapping width and height for quarter
 * turns, then sets the matrix, draws the frame and applies an inset region. When a font is set, it
 * records the font in the widget's DR and DA entries and in the stream's resources. It then works
 * out which rows fit, highlights the selected rows and writes the item names inside a
 * marked-content text block.
 */
using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Discribes list box widget annotation.
	/// </summary>
	public class PdfListBoxWidget : PdfFieldWidget
	{
		/// <summary>
		/// Initializes new instance of <see cref="PdfListBoxWidget"/> class.
		/// </summary>
		public PdfListBoxWidget()
			: base()
		{
		}

		internal PdfListBoxWidget(PdfCosDictionary dictionary)
			: base(dictionary)
		{
		}

		/// <summary>
		/// Returns null when the owning field is not a PdfListBoxField, and NavigateOptions uses it
		/// without a check.
		/// </summary>
		internal PdfListBoxField ListBoxField
		{
			get
			{
				return Field as PdfListBoxField;
			}
		}

		internal override void NavigateOptions()
		{
			// An empty rectangle produces no appearance, and the existing NormalAppearance is left
			// in place.
			if (SplitConnection.IsEmpty)
			{
				return;
			}

			var rectangle = SplitConnection;
			int rotation = Rotation;

			double width = rectangle.Width;
			double height = rectangle.Height;

			// For quarter turns the box is built in unrotated orientation: a 100 by 20 rectangle
			// at 90 degrees gives a 20 by 100 appearance. 180 degrees and other values keep the
			// original size.
			switch (rotation)
			{
				case 90:
				case 270:
				case -90:
				case -270:
					{
						var w = width;
						width = height;
						height = w;
						break;
					}
			}

			var appearance = new PdfAnnotationAppearance(width, height);
			NormalAppearance = appearance;
			appearance.Graphics.CheckView();

			var matrix = ViewFile();

			appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;

			ResolveAction(appearance);

			// Judging by their use below, the four values are the left, bottom, right and top
			// insets.
			double[] values = SortOutline(appearance, false);

			FormConverter.ReduceDirectory(appearance.Graphics.AllocateDrive.InternalStream, values[0], values[1], width - values[0] - values[2], height - values[1] - values[3], 0);
			FormConverter.DisconnectGroup(appearance.Graphics.AllocateDrive.InternalStream);

			// Without a font, only the frame is drawn, and DA and DR stay untouched.
			if (Font == null)
			{
				return;
			}

			// DR and its Font sub-dictionary are created on demand. The font is stored under the
			// same key here and in the appearance resources below, so both places refer to it by
			// one name.
			var dr = OpenBookmark[PdfNames.DR] as PdfCosDictionary;
			if (dr == null)
			{
				dr = new PdfCosDictionary();
				OpenBookmark[PdfNames.DR] = dr;
			}

			var font = dr[PdfNames.Font] as PdfCosDictionary;
			if (font == null)
			{
				font = new PdfCosDictionary();
				dr[PdfNames.Font] = font;
			}
			font[Font.ResolveAssembly] = Font.ChangeResource;

			string da = AllocateServer(Font, TextColor);
			OpenBookmark[PdfNames.DA] = new PdfCosString(da);

			var resources = appearance.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resources == null)
			{
				resources = new PdfCosDictionary();
				appearance.ContentStreamContainer[PdfNames.Resources] = resources;
			}

			var fontResources = resources[PdfNames.Font] as PdfCosDictionary;
			if (fontResources == null)
			{
				fontResources = new PdfCosDictionary();
				resources[PdfNames.Font] = fontResources;
			}

			fontResources[Font.ResolveAssembly] = Font.ChangeResource;

			var list = new PdfCosArray();
			list.Add(PdfNames.PDF);
			list.Add(PdfNames.Text);
			list.Add(PdfNames.ImageC);
			list.Add(PdfNames.ImageB);
			list.Add(PdfNames.ImageI);
			resources[PdfNames.ProcSet] = list;

			// Assigning a float gives about 1.2000000476, not exactly 1.2.
			double lineSpacing = 1.2f;
			double lead = Font.Size * lineSpacing;

			// The first baseline sits one font size below the top inset, and it is clamped to 1
			// when the box is shorter than that.
			double startY = height - values[3] - Font.Size;
			if (startY < 0)
			{
				startY = 1.0;
			}

			// For example, a height of 50 with bottom and top insets of 2 and a lead of 12 gives
			// 46 / 12, truncated to 3 rows.
			int visibleCount = (int)((height - values[1] - values[3]) / lead);
			int firstIndex = 0;
			int lastIndex = ListBoxField.Items.Count - 1;

			// When the items do not all fit, the window scrolls so that it ends on a selection
			// below it: 10 items, 3 visible rows and selection 7 give rows 5 to 7. Otherwise the
			// first rows that fit are shown.
			if (visibleCount < ListBoxField.Items.Count)
			{
				if (ListBoxField.SelectedIndex != -1 && ListBoxField.SelectedIndex >= visibleCount)
				{
					lastIndex = ListBoxField.SelectedIndex;
					firstIndex = (lastIndex - visibleCount) + 1;
				}
				else
				{
					lastIndex = visibleCount - 1;
				}
			}

			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "/Tx BMC\n");

			// When SelectedIndexes is null, the single SelectedIndex is highlighted instead.
			var indexes = ListBoxField.SelectedIndexes;
			if (indexes == null && ListBoxField.SelectedIndex != -1)
			{
				indexes = new int[] { ListBoxField.SelectedIndex };
			}

			if (indexes != null)
			{
				for (int i = 0; i < indexes.Length; i++)
				{
					// Rows are placed relative to the first shown item. With a height of 50, a top
					// inset of 2 and a lead of 12, y is 34, and row 1 is drawn at 22, across the
					// full width.
					int index = indexes[i] - firstIndex;
					double y = height - values[3] * 2 - lead;
					double yPos = y - index * lead;

					var brush = new PdfBrush(new PdfRgbColor(0, 0, 224));

					appearance.Graphics.DrawRectangle(brush, 0, yPos, width, lead);
				}
			}

			// The DA string is repeated inside the text object to set the font and colour for the
			// Tj operators.
			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "BT\n");
			string daNew = AllocateServer(Font, TextColor);
			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, daNew);
			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "\n");
			double dy = startY;
			// The first Td moves to the first baseline. Later Td operators are relative moves of 0
			// and -lead, so each item goes one row down.
			double dx = Math.Max(values[0] * 2, 2.0);
			for (var ix = firstIndex; ix <= lastIndex; ix++)
			{
				ControlSerializer.DetachAspect(appearance.Graphics.AllocateDrive.InternalStream, new double[] { dx, dy });
				ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "Td\n");
				// The item's display name is drawn, not its export value, encoded to bytes by the
				// font and written directly before Tj.
				byte[] input = Font.ConnectRegistry(ListBoxField.Items[ix].Name, false);
				appearance.Graphics.AllocateDrive.InternalStream.Write(input, 0, input.Length);
				ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, " Tj\n");

				dx = 0;
				dy = -Font.Size * lineSpacing;
			}
			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "ET\n");
			ControlSerializer.AddToolbar(appearance.Graphics.AllocateDrive.InternalStream, "EMC\n");

			// Finishes the stream, so it must come after every write to InternalStream.
			appearance.Graphics.CompressAndClose();
		}
	}
}
