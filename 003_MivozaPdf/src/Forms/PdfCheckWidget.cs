using System;
using System.Globalization;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a PDF check widget.
	/// </summary>
	public class PdfCheckWidget : PdfFieldWidget
	{
		#region private

		/// <summary>
		/// A value of -1 means there is no /Opt mapping, so state names derive from the export
		/// value. Otherwise it is the /Opt index, and the on state is named by that index, such as
		/// /2.
		/// </summary>
		private int _optionIndex;
		/// <summary>
		/// The /Opt array from this widget or, failing that, from its /Parent. It is only read or
		/// written when _optionIndex is not -1.
		/// </summary>
		private PdfCosArray _options;

		/// <summary>
		/// The export value of the check widget.
		/// </summary>
		protected string exportValue;

		/// <summary>
		/// Unchecked normal slot, plus the checked and unchecked slots for the rollover and down
		/// states. The checked normal slot is the inherited appearance field.
		/// </summary>
		private PdfAnnotationAppearance _uncheckedNormalAppearance;
		private PdfAnnotationAppearance _checkedRolloverAppearance;
		private PdfAnnotationAppearance _uncheckedRolloverAppearance;
		private PdfAnnotationAppearance _checkedDownAppearance;
		private PdfAnnotationAppearance _uncheckedDownAppearance;

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the PdfCheckWidget class.
		/// </summary>
		public PdfCheckWidget()
		{
			// A widget built from scratch starts with "Yes" as its export value and no /Opt index.
			exportValue = "Yes";

			_optionIndex = -1;
		}

		/// <summary>
		/// Initializes a new instance of the PdfCheckWidget class.
		/// </summary>
		internal PdfCheckWidget(PdfCosDictionary kernel)
			: base(kernel)
		{
			exportValue = "Yes";

			_optionIndex = -1;

			// Any key in /AP /N other than /Off names the on state, so it is taken as the export
			// value.
			PdfCosDictionary appearance = OpenBookmark[PdfNames.AP] as PdfCosDictionary;
			if (appearance != null)
			{
				PdfCosDictionary normalAppearance = appearance[PdfNames.N] as PdfCosDictionary;
				if (normalAppearance != null)
				{
					string[] keys = normalAppearance.Keys;

					foreach (string key in keys)
					{
						// Only the first non-/Off key is used; the loop breaks after it whether or
						// not /Opt applies.
						if (key != "/Off")
						{
							// The leading slash is dropped before the name goes through
							// GenerateBitmap.
							exportValue = AspectContext.GenerateBitmap(key.Substring(1));

							// /Opt is looked up on the widget first, then on its /Parent field
							// dictionary.
							_options = OpenBookmark[PdfNames.Opt] as PdfCosArray;
							if (_options == null)
							{
								PdfCosDictionary parent = OpenBookmark[PdfNames.Parent] as PdfCosDictionary;
								if (parent != null)
								{
									_options = parent[PdfNames.Opt] as PdfCosArray;
								}
							}

							if (_options == null)
							{
								break;
							}

							int index = -1;
							// A state name that parses as an integer below the /Opt length is
							// treated as an index. For example, a state /1 with a two-entry /Opt
							// makes ExportValue the second entry and _optionIndex 1. A name that
							// does not parse keeps the decoded export value and index -1.
							if ((int.TryParse(exportValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) && (index < _options.Length))
							{
								exportValue = _options.GetElementAsString(index);
								_optionIndex = index;
							}
							break;
						}
					}
				}
			}
		}

		#endregion

		#region internal members

		/// <summary>
		/// State name of the checked appearance. With _optionIndex 2 it is "/2"; otherwise it is
		/// the export value passed through DetachAspect with a slash prefixed. It serves both as
		/// the /AS value and as the /AP state key.
		/// </summary>
		internal string UpdateView
		{
			get
			{
				string result = "";

				if (_optionIndex == -1)
				{
					result = "/" + AspectContext.DetachAspect(ExportValue);
				}
				else
				{
					result = "/" + _optionIndex;
				}

				return result;
			}
		}

		/// <summary>
		/// The widget's /AS state, read through EditComponent with "/Off" as its second argument.
		/// The setter writes only when the value changes, and it mirrors the value into this widget
		/// dictionary's /V only when that entry already holds a non-empty value.
		/// </summary>
		internal string EnableAssistant
		{
			get
			{
				return OpenBookmark.EditComponent("/AS", "/Off");
			}
			set
			{
				if (value != this.EnableAssistant)
				{
					OpenBookmark[PdfNames.AS] = new PdfCosName(value);

					if (OpenBookmark.EditComponent("/V", "") != "")
					{
						OpenBookmark[PdfNames.V] = new PdfCosName(value);
					}
				}
			}
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets or sets the check style.
		/// </summary>
		public PdfCheckStyle CheckStyle
		{
			get
			{
				PdfCheckStyle result = PdfCheckStyle.Unknown;

				// /MK /CA holds a one-character style code. Codes 8, 6 and 7 all read as Cross;
				// any other or missing code gives Unknown.
				PdfCosDictionary characteristics = OpenBookmark[PdfNames.MK] as PdfCosDictionary;
				if (characteristics != null)
				{
					string checkStyle = characteristics.EditComponent("/CA", "");

					if (checkStyle == "4")
					{
						result = PdfCheckStyle.Check;
					}
					else if (checkStyle == "l")
					{
						result = PdfCheckStyle.Circle;
					}
					else if ((checkStyle == "8") || (checkStyle == "6") || (checkStyle == "7"))
					{
						result = PdfCheckStyle.Cross;
					}
					else if (checkStyle == "u")
					{
						result = PdfCheckStyle.Diamond;
					}
					else if (checkStyle == "n")
					{
						result = PdfCheckStyle.Square;
					}
					else if (checkStyle == "H")
					{
						result = PdfCheckStyle.Star;
					}
				}

				return result;
			}
			set
			{
				// Setting a known style stores its code. Cross is always written as 8, so a /CA of
				// 6 or 7 reads back as 8 after a round trip.
				if (value != PdfCheckStyle.Unknown)
				{
					PdfCosDictionary characteristics = OpenBookmark[PdfNames.MK] as PdfCosDictionary;
					if (characteristics == null)
					{
						characteristics = new PdfCosDictionary();
						OpenBookmark[PdfNames.MK] = characteristics;
					}

					// Code 4 (Check) is kept for any enum value not listed below.
					string checkStyle = "4";

					if (value == PdfCheckStyle.Check)
					{
						checkStyle = "4";
					}
					else if (value == PdfCheckStyle.Circle)
					{
						checkStyle = "l";
					}
					else if (value == PdfCheckStyle.Cross)
					{
						checkStyle = "8";
					}
					else if (value == PdfCheckStyle.Diamond)
					{
						checkStyle = "u";
					}
					else if (value == PdfCheckStyle.Square)
					{
						checkStyle = "n";
					}
					else if (value == PdfCheckStyle.Star)
					{
						checkStyle = "H";
					}

					characteristics[PdfNames.CA] = new PdfCosString(checkStyle);
				}
				else
				{
					// Unknown removes /CA and drops /MK altogether once it has no entries left.
					PdfCosDictionary characteristics = OpenBookmark[PdfNames.MK] as PdfCosDictionary;
					if (characteristics != null)
					{
						characteristics[PdfNames.CA] = null;

						if (characteristics.Count == 0)
						{
							OpenBookmark[PdfNames.MK] = null;
						}
					}
				}

				// Every assignment, Unknown included, rebuilds the normal appearances so the drawn
				// mark matches the new style.
				NavigateOptions();
			}
		}

		/// <summary>
		/// Gets or sets the check widget export value.
		/// </summary>
		public string ExportValue
		{
			get
			{ return exportValue; }
			set
			{
				if ((exportValue == null) || (exportValue.Length == 0))
				{
					throw new ArgumentException("ExportValue cannot be null or an empty string for a check widget.");
				}

				// Without an /Opt index the state name is tied to the export value, so the /AP /N
				// stream stored under the old name is moved to the new name. /R and /D keys stay
				// as they are. currentExportValue has to be taken before exportValue is replaced.
				if (_optionIndex == -1)
				{
					string currentExportValue = "/" + AspectContext.DetachAspect(exportValue);

					exportValue = value;

					PdfCosDictionary appearance = OpenBookmark[PdfNames.AP] as PdfCosDictionary;
					if (appearance != null)
					{
						PdfCosDictionary normalApperance = appearance[PdfNames.N] as PdfCosDictionary;
						if (normalApperance != null)
						{
							PdfCosObject exportValueData = normalApperance[currentExportValue];
							normalApperance.ReduceDirectory(currentExportValue);
							normalApperance["/" + AspectContext.DetachAspect(exportValue)] = exportValueData;
						}
					}
				}
				else
				{
					// With an /Opt index the state name stays numeric, so only the /Opt entry
					// changes.
					exportValue = value;
					_options[_optionIndex] = new PdfCosString(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the check widget is checked.
		/// </summary>
		public bool Checked
		{
			get
			{
				// Compares /AS with the export value prefixed by a slash, or with the numeric
				// state name when an /Opt index is in use.
				if (_optionIndex == -1)
				{
					return (this.EnableAssistant == "/" + this.ExportValue);
				}
				else
				{
					return (this.EnableAssistant == ("/" + _optionIndex));
				}
			}
			set
			{
				// The value lives on the dictionary that carries /T; when Field.ToggleSelection
				// has no /T, its /Parent is used instead.
				PdfCosDictionary baseField = this.Field.ToggleSelection;
				if (baseField.EditComponent("/T", "") == "")
				{
					baseField = baseField[PdfNames.Parent] as PdfCosDictionary;
				}

				// Checking resets /V to /Off, turns on every widget of the field whose export
				// value equals this one, and turns all others off. Widgets sharing an export value
				// therefore switch together, and /V ends up as the on state of the last matching
				// widget.
				if (value == true)
				{
					baseField[PdfNames.V] = PdfNames.Off;
					for (int i = 0; i < this.Field.Widgets.Count; i++)
					{
						PdfCheckWidget currentWidget = this.Field.Widgets[i] as PdfCheckWidget;

						if (currentWidget.ExportValue == this.ExportValue)
						{													
							// The on state is UpdateView passed through GenerateBitmap; /V is then
							// read back from EnableAssistant so both hold the same name.
							currentWidget.EnableAssistant = AspectContext.GenerateBitmap(currentWidget.UpdateView);
							baseField[PdfNames.V] = new PdfCosName(currentWidget.EnableAssistant);					
						}
						else
						{							
							currentWidget.EnableAssistant = "/Off";
						}
					}
				}
				else
				{
					// Unchecking touches only widgets sharing this export value. /V is reset to
					// /Off only when it currently names such a widget's state, which is why that
					// comparison comes before /AS is set to /Off.
					for (int i = 0; i < this.Field.Widgets.Count; i++)
					{
						PdfCheckWidget currentWidget = this.Field.Widgets[i] as PdfCheckWidget;

						if (currentWidget.ExportValue == this.ExportValue)
						{
							if (baseField.EditComponent("/V", "") == currentWidget.EnableAssistant)
							{
								baseField[PdfNames.V] = PdfNames.Off;
							}

							currentWidget.EnableAssistant = "/Off";
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets normal PdfAnnotationAppearance container for the checked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateNormalAppearance
		{
			// The checked normal appearance is held in the inherited appearance field. Assigning a
			// different instance stores it under /AP /N at the UpdateView state name; assigning
			// null removes that entry.
			get
			{ return appearance; }
			set
			{
				if (appearance != value)
				{
					appearance = value;
					SetStateAppearance("/N", UpdateView, appearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets normal PdfAnnotationAppearance for the unchecked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateNormalAppearance
		{
			// Follows the same pattern with /Off as the state name. Like every slot setter here,
			// it acts only when the reference changes.
			get
			{ return _uncheckedNormalAppearance; }
			set
			{
				if (_uncheckedNormalAppearance != value)
				{
					_uncheckedNormalAppearance = value;
					SetStateAppearance("/N", "/Off", _uncheckedNormalAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets rollover PdfAnnotationAppearance container for the checked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateRolloverAppearance
		{
			// /R holds the rollover states; the checked entry is keyed by UpdateView.
			get
			{ return _checkedRolloverAppearance; }
			set
			{
				if (_checkedRolloverAppearance != value)
				{
					_checkedRolloverAppearance = value;
					SetStateAppearance("/R", UpdateView, _checkedRolloverAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets rollover PdfAnnotationAppearance for the unchecked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateRolloverAppearance
		{
			get
			{ return _uncheckedRolloverAppearance; }
			set
			{
				if (_uncheckedRolloverAppearance != value)
				{
					_uncheckedRolloverAppearance = value;
					SetStateAppearance("/R", "/Off", _uncheckedRolloverAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets down PdfAnnotationAppearance container for the checked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance CheckedStateDownAppearance
		{
			// /D holds the down states, keyed like /N and /R.
			get
			{ return _checkedDownAppearance; }
			set
			{
				if (_checkedDownAppearance != value)
				{
					_checkedDownAppearance = value;
					SetStateAppearance("/D", UpdateView, _checkedDownAppearance);
				}
			}
		}

		/// <summary>
		/// Gets or sets down PdfAnnotationAppearance for the unchecked state of check widget.
		/// </summary>
		public PdfAnnotationAppearance UncheckedStateDownAppearance
		{
			get
			{ return _uncheckedDownAppearance; }
			set
			{
				if (_uncheckedDownAppearance != value)
				{
					_uncheckedDownAppearance = value;
					SetStateAppearance("/D", "/Off", _uncheckedDownAppearance);
				}
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Normalizes stateName by stripping its slash, passing it through DetachAspect and
		/// re-adding the slash, so "/Off" and UpdateView names go through the same step. A non-null
		/// appearance creates /AP and the appearanceType dictionary on demand. Null deletes the
		/// state key, then removes the appearanceType dictionary if it is left empty.
		/// </summary>
		private void SetStateAppearance(string appearanceType, string stateName, PdfAnnotationAppearance stateAppearance)
		{
			stateName = stateName.Substring(1);
			stateName = AspectContext.DetachAspect(stateName);
			stateName = "/" + stateName;

			if (stateAppearance != null)
			{
				PdfCosDictionary appearance = OpenBookmark[PdfNames.AP] as PdfCosDictionary;
				if (appearance == null)
				{
					appearance = new PdfCosDictionary();
					OpenBookmark[PdfNames.AP] = appearance;
				}

				PdfCosDictionary states = appearance[appearanceType] as PdfCosDictionary;
				if (states == null)
				{
					states = new PdfCosDictionary();
					appearance[appearanceType] = states;
				}

				states[stateName] = stateAppearance.ContentStreamContainer;
			}
			else
			{
				PdfCosDictionary appearance = OpenBookmark[PdfNames.AP] as PdfCosDictionary;
				if (appearance != null)
				{
					PdfCosDictionary states = appearance[appearanceType] as PdfCosDictionary;
					if (states != null)
					{
						states.ReduceDirectory(stateName);
						if (states.Count == 0)
						{
							appearance.ReduceDirectory(appearanceType);
						}
					}
				}
			}
		}

		#endregion

		#region internal members

		/// <summary>
		/// Loads existing streams into the slots. Under each of /N, /R and /D, the /Off key fills
		/// the unchecked slot and any other key fills the checked slot; the last such key wins if
		/// there are several. Fields are assigned directly rather than through the properties, so
		/// nothing is written back into /AP. Entries that are not streams are skipped.
		/// </summary>
		internal override void DisableClient()
		{
			PdfCosDictionary appearance = OpenBookmark[PdfNames.AP] as PdfCosDictionary;
			if (appearance != null)
			{
				PdfCosDictionary normalAppearance = appearance[PdfNames.N] as PdfCosDictionary;
				if (normalAppearance != null)
				{
					string[] keys = normalAppearance.Keys;

					foreach (string key in keys)
					{
						if (key == "/Off")
						{
							PdfCosStream data = normalAppearance[key] as PdfCosStream;
							if (data != null)
							{
								_uncheckedNormalAppearance = new PdfAnnotationAppearance(data);
								_uncheckedNormalAppearance.ContentStreamContainer.OrderDisk = false;
							}
						}
						else
						{
							PdfCosStream data = normalAppearance[key] as PdfCosStream;
							if (data != null)
							{
								this.appearance = new PdfAnnotationAppearance(data);
								this.appearance.ContentStreamContainer.OrderDisk = false;
							}
						}
					}
				}

				PdfCosDictionary rolloverAppearance = appearance[PdfNames.R] as PdfCosDictionary;
				if (rolloverAppearance != null)
				{
					string[] keys = rolloverAppearance.Keys;

					foreach (string key in keys)
					{
						if (key == "/Off")
						{
							PdfCosStream data = rolloverAppearance[key] as PdfCosStream;
							if (data != null)
							{
								_uncheckedRolloverAppearance = new PdfAnnotationAppearance(data);
								_uncheckedRolloverAppearance.ContentStreamContainer.OrderDisk = false;
							}
						}
						else
						{
							PdfCosStream data = rolloverAppearance[key] as PdfCosStream;
							if (data != null)
							{
								_checkedRolloverAppearance = new PdfAnnotationAppearance(data);
								_checkedRolloverAppearance.ContentStreamContainer.OrderDisk = false;
							}
						}
					}
				}

				PdfCosDictionary downAppearance = appearance[PdfNames.D] as PdfCosDictionary;
				if (downAppearance != null)
				{
					string[] keys = downAppearance.Keys;

					foreach (string key in keys)
					{
						if (key == "/Off")
						{
							PdfCosStream data = downAppearance[key] as PdfCosStream;
							if (data != null)
							{
								_uncheckedDownAppearance = new PdfAnnotationAppearance(data);
								_uncheckedDownAppearance.ContentStreamContainer.OrderDisk = false;
							}
						}
						else
						{
							PdfCosStream data = downAppearance[key] as PdfCosStream;
							if (data != null)
							{
								_checkedDownAppearance = new PdfAnnotationAppearance(data);
								_checkedDownAppearance.ContentStreamContainer.OrderDisk = false;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds only the /N appearances; /R and /D are never regenerated here. An empty
		/// SplitConnection leaves everything untouched.
		/// </summary>
		internal override void NavigateOptions()
		{
			if (this.SplitConnection.IsEmpty)
			{
				return;
			}

			PdfStandardRectangle rect = this.SplitConnection;
			int rotation = this.Rotation;

			double width = rect.Width;
			double height = rect.Height;

			// A quarter-turn swaps the box: a 20 by 10 rectangle with rotation 90 or -270 gives a
			// 10 by 20 appearance. Rotations of 0, 180 or any other value keep the original size.
			switch (rotation)
			{
				case 90:
				case 270:
				case -90:
				case -270:
					{
						double oldWidth = width;
						width = height;
						height = oldWidth;
						break;
					}
				default:
					{
						break;
					}					
			}

			// Assigning through the property sets the appearance field and registers the stream
			// under the checked state name; this must happen before appearance is used on the next
			// lines. Both streams share the one matrix array from ViewFile.
			this.CheckedStateNormalAppearance = new PdfAnnotationAppearance(width, height);
			this.CheckedStateNormalAppearance.Graphics.CheckView();
			PdfCosArray matrix = ViewFile();
			appearance.ContentStreamContainer[PdfNames.Matrix] = (PdfCosObject)matrix;
			this.DrawAppearance(appearance, "/N", true);

			// The unchecked stream goes through the same steps, but its draw call passes false, so
			// no mark is added.
			this.UncheckedStateNormalAppearance = new PdfAnnotationAppearance(width, height);
			this.UncheckedStateNormalAppearance.Graphics.CheckView();
			_uncheckedNormalAppearance.ContentStreamContainer[PdfNames.Matrix] = (PdfCosObject)matrix;
			this.DrawAppearance(_uncheckedNormalAppearance, "/N", false);
		}

		/// <summary>
		/// Order matters here. ResolveAction and SortOutline run first, and SortOutline's returned
		/// border widths position the mark. CompressAndClose finishes the stream last. The flag
		/// passed to SortOutline is true only for "/D", which NavigateOptions never passes.
		/// </summary>
		private void DrawAppearance(PdfAnnotationAppearance widgetAppearance, string appearanceType, bool drawCheckMark)
		{
			this.ResolveAction(widgetAppearance);

			double[] borders = this.SortOutline(widgetAppearance, appearanceType == "/D");

			if (drawCheckMark)
			{
				this.DrawCheckMark(widgetAppearance, borders);
			}

			widgetAppearance.Graphics.CompressAndClose();
		}

		private void DrawCheckMark(PdfAnnotationAppearance widgetAppearance, double[] borders)
		{
			// The mark area is inset by the border width plus 2 on each side. For example, a 20 by
			// 20 appearance with all borders 1 gives a rectangle from (3, 3) to (17, 17), 14 units
			// wide.
			PdfStandardRectangle checkRect = new PdfStandardRectangle(borders[0] + 2.0, borders[1] + 2.0, widgetAppearance.Width - borders[2] - 2.0, widgetAppearance.Height - borders[3] - 2.0);

			PdfColor currentTextColor = this.TextColor;

			// With no TextColor nothing is drawn, so the checked stream holds only what
			// DrawAppearance wrote before the mark.
			if (currentTextColor != null)
			{
				// BuildDatabase fills doubleBuffer with the color components and returns their
				// count, which the four color calls below read.
				int count = currentTextColor.BuildDatabase(this.doubleBuffer, 0);

				FormConverter.ResolveFunction(widgetAppearance.Graphics.AllocateDrive.InternalStream, currentTextColor.ColorSpace.NavigateQueue);
				FormConverter.ChangeToolbox(widgetAppearance.Graphics.AllocateDrive.InternalStream, currentTextColor.ColorSpace, this.doubleBuffer, 0, count);
				FormConverter.TestSymbol(widgetAppearance.Graphics.AllocateDrive.InternalStream, currentTextColor.ColorSpace.NavigateQueue);
				FormConverter.ChangeResource(widgetAppearance.Graphics.AllocateDrive.InternalStream, currentTextColor.ColorSpace, this.doubleBuffer, 0, count);
							
				// An Unknown style matches no case, so the color is set but no shape is drawn.
				switch (CheckStyle)
				{
					case PdfCheckStyle.Check:
						{							
							// Check and Star map their fixed path into checkRect with four
							// six-number transforms: a move to its top-left corner, a scale of
							// width and height by fixed divisors, a shift by fixed offsets, then a
							// flip of the vertical axis.
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, 1.0, checkRect.LLX, checkRect.URY);
                            FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.Width / 11.83, 0, 0, checkRect.Height / 11.426, 0, 0);
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, 1.0, -1.3007813, 1.4000387);
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, -1.0, 0, 0);

							string s1 = "12.867188 1.4000387 m 13.130859 1.85707 l 11.414063 3.0699606 9.8232422 4.6051168 8.3583984 6.4625387 c 6.8935547 8.3199606 5.8359375 10.139297 5.1855469 11.920547 c 4.7988281 12.175429 l 4.4648438 12.392226 4.1777344 12.609023 3.9375 12.82582 c 3.8964844 12.614882 3.7822266 12.275039 3.5947266 11.806289 c 3.3925781 11.305312 l 2.953125 10.221328 2.5825195 9.4640036 2.2807617 9.0333395 c 1.9790039 8.6026754 1.6523438 8.3697653 1.3007813 8.334609 c 1.7753906 7.9010153 2.1884766 7.6842184 2.5400391 7.6842184 c 3.0263672 7.6842184 3.5595703 8.3375387 4.1396484 9.6441793 c 4.4560547 10.347304 l 5.4931641 8.4898825 6.7456055 6.778945 8.2133789 5.2144918 c 9.6811523 3.6500387 11.232422 2.3785543 12.867188 1.4000387 c f ";
              
							// The path string is written to the stream as-is through AddToolbar.
							ControlSerializer.AddToolbar(widgetAppearance.Graphics.AllocateDrive.InternalStream, s1);

							break;
						}
					case PdfCheckStyle.Circle:
						{
							// Circle and Square both receive the lower-left corner, width and
							// height of checkRect, followed by ReplaceActivity.
							FormConverter.ConnectAspect(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX, checkRect.LLY, checkRect.Width, checkRect.Height, 0);
							FormConverter.ReplaceActivity(widgetAppearance.Graphics.AllocateDrive.InternalStream);
							break;
						}
					case PdfCheckStyle.Cross:
						{
							// Cross draws two diagonals corner to corner, lower-left to
							// upper-right and then upper-left to lower-right.
							FormConverter.ToggleSelection(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0);
							FormConverter.DisconnectEmulator(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX, checkRect.LLY, checkRect.URX, checkRect.URY);
							FormConverter.DisconnectEmulator(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX, checkRect.URY, checkRect.URX, checkRect.LLY);
							FormConverter.AllocateDeployment(widgetAppearance.Graphics.AllocateDrive.InternalStream);
							break;
						}
					case PdfCheckStyle.Diamond:
						{
							// Diamond joins the midpoints of the four sides. With checkRect from
							// (3, 3) to (17, 17), the points are (3, 10), (10, 17), (17, 10) and
							// (10, 3).
							FormConverter.OrderPackage(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX, checkRect.LLY + (checkRect.Height / 2));
							FormConverter.TestPciture(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX + (checkRect.Width / 2), checkRect.URY);
							FormConverter.TestPciture(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.URX, checkRect.LLY + (checkRect.Height / 2));
							FormConverter.TestPciture(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX + (checkRect.Width / 2), checkRect.LLY);
							FormConverter.ReplaceActivity(widgetAppearance.Graphics.AllocateDrive.InternalStream);
							break;
						}
					case PdfCheckStyle.Square:
						{
							FormConverter.ReduceDirectory(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.LLX, checkRect.LLY, checkRect.Width, checkRect.Height, 0);
							FormConverter.ReplaceActivity(widgetAppearance.Graphics.AllocateDrive.InternalStream);
							break;
						}
					case PdfCheckStyle.Star:
						{
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, 1.0, checkRect.LLX, checkRect.URY);
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, checkRect.Width / 11.9, 0, 0, checkRect.Height / 11.324, 0, 0);
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, 1.0, -1.7688802, 3.052578);
							FormConverter.IncreaseClient(widgetAppearance.Graphics.AllocateDrive.InternalStream, 1.0, 0, 0, -1.0, 0, 0);

							string s2 = "7.71875 3.052578 m 9.1236982 7.3774481 l 13.66862 7.3774481 l 9.9954424 10.051928 l 11.400391 14.376797 l 7.71875 11.702318 l 4.0371094 14.376797 l 5.4420571 10.051928 l 1.7688802 7.3774481 l 6.3138022 7.3774481 l f";

							ControlSerializer.AddToolbar(widgetAppearance.Graphics.AllocateDrive.InternalStream, s2);

							break;
						}
				}
			}
		}

		#endregion

		#region virtual

		/// <summary>
		/// With no text font, the base string is prefixed with a ZapfDingbats font operator of size
		/// 0, so the result names a font even when none was supplied.
		/// </summary>
		internal override string AllocateServer(PdfFont textFont, PdfColor textColor)
		{
			string result = base.AllocateServer(textFont, textColor);

			if (textFont == null)
			{
				result = "/ZapfDingbats 0 Tf " + result;
			}

			return result;
		}

		#endregion
	}
}
