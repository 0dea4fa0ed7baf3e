/*
 * Checks a PDF document's object tree against PDF/A rules for one chosen format and collects every
 * violation as a PdfAException in a shared list, so a single run reports all problems at once.
 * Save and CopyMenuItem both start from the catalog dictionary in CheckPdfDictionary. That method
 * records catalog-level problems, reads the output intents to set the RGB and CMYK profile flags,
 * and then walks the page tree. Each page goes through annotation, content-colour and resource
 * checks, and resources recurse into XObjects, fonts, graphics states, colour spaces, patterns and
 * shadings. The profile flags are set before any page is visited, because the colour checks
 * compare against them. Collected errors are thrown together as one PdfAAggregateException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Standards
{
	/// <summary>
	/// PDF format converter performs all necessary checks and updates PDFs so that they meet the requirements of PDF/A specification.
	/// </summary>
	public class PdfAFormatter : PdfStandardFormatter
	{
		/// <summary>
		/// Target format chosen at construction. Several rules apply only when it is PdfA1b, and
		/// ListAspect reads it to choose the metadata values it writes.
		/// </summary>
		PdfAFormat format;
		/// <summary>
		/// Family label built into every message text. It is set once by the constructor and never
		/// changes afterwards.
		/// </summary>
		string formatName;
		/// <summary>
		/// Shared sink for every check method. Checks only append to it, and the caller reads the
		/// count after the walk to decide whether to throw.
		/// </summary>
		List<PdfAException> errors;
		/// <summary>
		/// Set only from a /GTS_PDFA1 output intent whose profile has 3 components. It stays false
		/// when there are no intents, and it is compared by every colour check on pages,
		/// annotations, colour spaces and shadings.
		/// </summary>
		bool validationProfileHasRGB;
		/// <summary>
		/// Set only from a /GTS_PDFA1 output intent whose profile has 4 components. Both flags can
		/// be true when the document carries several intents.
		/// </summary>
		bool validationProfileHasCMYK;
		/// <summary>
		/// Stack of resource dictionaries on the current recursion chain, compared by reference. A
		/// dictionary is pushed on entry to CheckPageResources and popped at its end, so one that
		/// reaches itself through a form XObject or a tiling pattern stops instead of recursing
		/// without end. A dictionary reached again from another page is not on the stack and is
		/// checked again.
		/// </summary>
		List<PdfCosDictionary> resourcesInProgress = new List<PdfCosDictionary>();

		/// <summary>
		/// Only allocates the error list; the public constructor chains through it.
		/// </summary>
		private PdfAFormatter()
		{
			errors = new List<PdfAException>();
		}

		/// <summary>
		/// Any format not listed below keeps the generic name "PDF/A" in messages, and
		/// ListAspect leaves its level and conformance unset.
		/// </summary>
		public PdfAFormatter(PdfAFormat format) : this()
		{
			// Kept for ListAspect and for the PdfA1b-only branches in the checks.
			this.format = format;
			// Set first so that formats not handled in the switch still get a usable message
			// label.
			this.formatName = "PDF/A";

			// The conformance letter is not part of the label, so PdfA2a, PdfA2b and PdfA2u all
			// produce messages that say "PDF/A-2".
			switch(format)
			{
				case PdfAFormat.PdfA1b:
					this.formatName = "PDF/A-1";
					break;
				case PdfAFormat.PdfA2a:
				case PdfAFormat.PdfA2b:
				case PdfAFormat.PdfA2u:
					this.formatName = "PDF/A-2";
					break;
				case PdfAFormat.PdfA3a:
				case PdfAFormat.PdfA3b:
				case PdfAFormat.PdfA3u:
					this.formatName = "PDF/A-3";
					break;
			}
		}

		/// <summary>
		/// Saves the PDF to PDF/A compliant file.
		/// </summary>
		/// <param name="document">The PDF document to save.</param>
		/// <param name="stream">The stream to save the document to.</param>
		/// <param name="format">The format of the desired PDF/A compilant file.</param>
		/// <exception cref="Mivoza.Pdf.Standards.PdfAAggregateException">Thrown when the document does not meet the requirements of the PDF/A format.</exception>
		static public void Save(PdfFixedDocument document, Stream stream, PdfAFormat format)
		{
			// A fresh instance starts with an empty error list and both profile flags false, so no
			// reset is needed before the check.
			PdfAFormatter pdfAFormatter = new PdfAFormatter(format);
			
			// Runs before the check, so the check reads document.CosDictionary as it stands after
			// this call.
			document.PrepareForValidation();

			// The check runs before ListAspect stamps the PDF/A level, so a document that
			// throws leaves its metadata unchanged. The formatter flag is true here, so missing
			// embedded TrueType fonts are reported.
			pdfAFormatter.CheckPdfDictionary(document.CosDictionary, true);

			//if errors were found, throw them and do not save the file.
			if(pdfAFormatter.errors.Count > 0)
			{
				// Every collected error travels in one exception, and document.Save below is not
				// reached, so nothing from this call is written to the stream.
				throw new PdfAAggregateException(PdfAError.InvalidPdfADocument, "One or more errors have occured.", pdfAFormatter.errors);
			}

			// Reached only after a check with no errors. It sets the format values in the XMP
			// metadata just before saving.
			pdfAFormatter.ListAspect(document);

			//document passed the check without errors, proceed with saving PDF
			document.Save(stream);
		}

		/// <summary>
		/// Runs the same check as Save with the caller's formatter flag and throws on errors. It
		/// does not call PrepareForValidation, ListAspect or document.Save. Because this instance
		/// can be reused, its state is reset first.
		/// </summary>
		internal override void CopyMenuItem(PdfFixedDocument document, bool formatter)
		{
			// Both lists are cleared so errors and in-progress resources from an earlier check on
			// this instance do not carry into this one. The output profile flags are reset too, so
			// only this document's output intents are in effect.
			errors.Clear();
			resourcesInProgress.Clear();
			// Without this reset, an RGB or CMYK output intent found in an earlier document would
			// still satisfy the colour checks for this one.
			validationProfileHasRGB = false;
			validationProfileHasCMYK = false;

			//start the check
			CheckPdfDictionary(document.CosDictionary, formatter);

			//if errors were found, throw them.
			if(errors.Count > 0)
			{
				throw new PdfAAggregateException(PdfAError.InvalidPdfADocument, "One or more errors have occured.", errors);
			}
		}

		internal override void ListAspect(PdfFixedDocument document)
		{
			// Set for every format, including those the switch below does not handle.
			document.XmpMetadata.FormatClient = true;

			// Writes the family digit into NavigateQueue and the conformance letter into
			// SplitMenu. For example, PdfA2u gives "2" and "U", and PdfA1b gives "1" and "B".
			switch(format)
			{
				case PdfAFormat.PdfA1b:
					document.XmpMetadata.NavigateQueue = "1"; 
					document.XmpMetadata.SplitMenu = "B";
					break;
				case PdfAFormat.PdfA2a:
					document.XmpMetadata.NavigateQueue = "2";
					document.XmpMetadata.SplitMenu = "A";
					break;
				case PdfAFormat.PdfA2b:
					document.XmpMetadata.NavigateQueue = "2"; 
					document.XmpMetadata.SplitMenu = "B";
					break;
				case PdfAFormat.PdfA2u:
					document.XmpMetadata.NavigateQueue = "2"; 
					document.XmpMetadata.SplitMenu = "U";
					break;
				case PdfAFormat.PdfA3a:
					document.XmpMetadata.NavigateQueue = "3"; 
					document.XmpMetadata.SplitMenu = "A";
					break;
				case PdfAFormat.PdfA3b:
					document.XmpMetadata.NavigateQueue = "3"; 
					document.XmpMetadata.SplitMenu = "B";
					break;
				case PdfAFormat.PdfA3u:
					document.XmpMetadata.NavigateQueue = "3"; 
					document.XmpMetadata.SplitMenu = "U";
					break;
			}
		}

		/// <summary>
		/// Catalog-level rules come first, then the output intents, then the page tree. That order
		/// matters, because the page checks depend on the profile flags set by the output intents.
		/// </summary>
		void CheckPdfDictionary(PdfCosDictionary document, bool formatter)
		{
			// Prefix for the messages raised at catalog level; page-level messages build their own
			// "Page N" prefix.
			string documentError = "Document: ";

			//file attachments - prohibited in PDF/A-1
			if(format == PdfAFormat.PdfA1b)
			{
				// Only the presence of an /EmbeddedFiles dictionary under /Names is tested; its
				// entries are not inspected.
				PdfCosDictionary names = document[PdfNames.Names] as PdfCosDictionary;
				if(names != null)
				{
					PdfCosDictionary embeddedFiles = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;
					if(embeddedFiles != null)
					{
						errors.Add(new PdfAException(PdfAError.DocumentAttachmentsAreNotAllowed, documentError + "File attachments are not allowed in a " + formatName + " document."));
					}
				}
			}

			//optional content - prohibited in PDF/A-1
			if(format == PdfAFormat.PdfA1b)
			{
				// The presence of an /OCProperties dictionary alone is reported; its contents are
				// not read.
				PdfCosDictionary ocProperties = document[PdfNames.OCProperties] as PdfCosDictionary;
				if(ocProperties != null)
				{
					errors.Add(new PdfAException(PdfAError.OptionalContentIsNotAllowed, documentError + "Optional content is not allowed in a " + formatName + " document."));
				}
			}

			//document additional actions - prohibited
			PdfCosDictionary additionalActions = document[PdfNames.AA] as PdfCosDictionary;
			// Applies to every format, not only PdfA1b.
			if(additionalActions != null)
			{
				errors.Add(new PdfAException(PdfAError.DocumentAdditionalActionsAreNotAllowed, documentError + "Document additional actions are not allowed in a " + formatName + " document."));
			}

			//document open action - some action types are prohibited
			PdfCosDictionary openAction = document[PdfNames.OpenAction] as PdfCosDictionary;
			// Only an open action that is a dictionary is tested. An /OpenAction of any other type
			// gives null from the cast and passes unchecked.
			if(openAction != null)
			{
				// The /S action type is compared against the prohibited list shared with
				// annotation actions.
				string action = openAction.EditComponent("/S", string.Empty);
				if(IsOpenActionProhibited(action))
				{
					errors.Add(new PdfAException(PdfAError.DocumentOpenActionTypeIsNotAllowed, documentError + "The type of the document's open action is not allowed in a " + formatName + " document."));
				}
			}

			//metadata - mandatory
			PdfCosStream metadata = document[PdfNames.Metadata] as PdfCosStream;
			// A /Metadata entry that exists but is not a stream also counts as missing.
			if(metadata == null)
			{
				errors.Add(new PdfAException(PdfAError.DocumentMetadataIsMissing, documentError + "Document metadata is mandatory in a " + formatName + " document."));
			}

			//AcroForm - /NeedAppearances cannot be true
			PdfCosDictionary acroForm = document[PdfNames.AcroForm] as PdfCosDictionary;
			if(acroForm != null)
			{
				// Only an explicit true is reported; an absent key falls back to false and passes.
				bool needAppearances = acroForm.DisconnectEmulator("/NeedAppearances", false);
				if(needAppearances == true)
				{
					errors.Add(new PdfAException(PdfAError.DocumentAcroFormNeedAppearancesKeyIsNotAllowed, documentError + "The /NeedAppearances key in document\'s AcroForm cannot be set to true in a " + formatName + " document."));
				}
			}

			//output intents - detect the color components of the output profile
			PdfCosArray outputIntents = document[PdfNames.OutputIntents] as PdfCosArray;
			if(outputIntents != null)
			{
				// The loop does not stop at the first match, so every qualifying intent can add to
				// the profile flags.
				for(int opIndex = 0; opIndex < outputIntents.Length; opIndex++)
				{
					PdfCosDictionary outputIntent = outputIntents[opIndex] as PdfCosDictionary;
					if(outputIntent != null)
					{
						string intentType = outputIntent.EditComponent("/S", string.Empty);
						// Intents with any other /S subtype are ignored and leave both flags
						// unchanged.
						if(intentType == "/GTS_PDFA1")
						{
							PdfCosStream intentProfile = outputIntent[PdfNames.DestOutputProfile] as PdfCosStream;
							if(intentProfile != null)
							{
								// A missing /N falls back to 0, and a count such as 1 sets neither
								// flag, so colour content on the pages is then reported as having
								// no output profile.
								int componentsCount = intentProfile.RegisterMemory("/N", 0);

								//components count for sRGB profile: 3 (ICC)
								if(componentsCount == 3)
								{
									//profile contains 3 color components - RGB
									validationProfileHasRGB = true;
								}
								//components count for CMYK profile: 4 (ICC)
								else if(componentsCount == 4)
								{
									//profile contains 4 color components - CMYK
									validationProfileHasCMYK = true;
								}
							}
						}
					}
				}
			}

			// Intermediate page tree nodes are walked down to their pages. The page number counts
			// every leaf kid, including kids that are not dictionaries, and starts at 0.
			PdfCosDictionary pages = document[PdfNames.Pages] as PdfCosDictionary;
			if(pages != null)
			{
				// Passed by ref, so increments made in nested nodes carry over to later siblings
				// and the numbering is continuous across the whole tree.
				int pageNumber = 0;
				List<PdfCosDictionary> visitedNodes = new List<PdfCosDictionary>();
				// The root is seeded into the list so that a kid pointing back to the root is not
				// walked again.
				visitedNodes.Add(pages);
				CheckPageTreeNode(pages, ref pageNumber, formatter, visitedNodes);
			}
		}

		/// <summary>
		/// Depth-first walk in kid order. A kid with its own /Kids array is treated as an
		/// intermediate node, and anything else as a leaf page. For example, root kids [A, p3]
		/// where A has kids [p1, p2] give p1 = 0, p2 = 1 and p3 = 2.
		/// </summary>
		private void CheckPageTreeNode(PdfCosDictionary node, ref int pageNumber, bool formatter, List<PdfCosDictionary> visitedNodes)
		{
			PdfCosArray kids = node[PdfNames.Kids] as PdfCosArray;
			if(kids == null)
			{
				// A node without a /Kids array contributes no pages and no page numbers.
				return;
			}
			for(int kidIndex = 0; kidIndex < kids.Length; kidIndex++)
			{
				PdfCosDictionary page = kids[kidIndex] as PdfCosDictionary;
				// A dictionary is treated as a node only when it has a /Kids array; a dictionary
				// without one is checked as a page.
				if((page != null) && ((page[PdfNames.Kids] as PdfCosArray) != null))
				{
					// A node that is already on the visited list is not entered again.
					if(!ContainsReference(visitedNodes, page))
					{
						// The visited list is never trimmed, so a node reachable from two parents
						// is walked only once and its pages are numbered only once.
						visitedNodes.Add(page);
						CheckPageTreeNode(page, ref pageNumber, formatter, visitedNodes);
					}
					// Intermediate nodes do not take a page number.
					continue;
				}
				if(page != null)
				{
					CheckPage(page, pageNumber, formatter, format, formatName);
				}
				pageNumber++;
			}
		}

		/// <summary>
		/// Annotations are checked first, then content colours, then resources. The "Page N" prefix
		/// built here is used only for resource messages; the other two checks build their own text
		/// from pageNumber.
		/// </summary>
		void CheckPage(PdfCosDictionary page, int pageNumber, bool saveFormatter, PdfAFormat newFormat, string newFormatName)
		{
			string pageError = "Page " + pageNumber;

			CheckAnnotations(page, pageNumber, saveFormatter, newFormat, newFormatName);

			CheckContent(page, pageNumber, saveFormatter, newFormat, newFormatName);

			// Only the page's own /Resources entry is read. When it is absent or not a dictionary,
			// CheckPageResources returns at once.
			PdfCosDictionary pageResources = page[PdfNames.Resources] as PdfCosDictionary;
			CheckPageResources(pageResources, pageError, saveFormatter, newFormat, newFormatName);
		}

		void CheckContent(PdfCosDictionary page, int pageNumber, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			// /Contents may be an array of streams or a single stream, and both forms are
			// normalised into one array. When it is neither, the array stays empty, no colours are
			// found and no content error can arise.
			PdfCosArray pageContents = page[PdfNames.Contents] as PdfCosArray;
			if(pageContents == null)
			{
				pageContents = new PdfCosArray();
				PdfCosStream pageContentsStream = page[PdfNames.Contents] as PdfCosStream;
				if(pageContentsStream != null)
				{
					pageContents.Add(pageContentsStream);
				}
			}

			bool contentsHaveRGBColors = false;
			bool contentsHaveCMYKColors = false;
			bool contentsHaveGrayColors = false;
			// One parser serves all content streams of the page, with the page dictionary as its
			// context. Its three colour properties are read after each stream.
			Pcl.ActionDictionary colorParser = new Pcl.ActionDictionary();
			colorParser.Context = page;

            for (int contentsIndex = 0; contentsIndex < pageContents.Length; contentsIndex++)
            {
                PdfCosStream cosStream = pageContents[contentsIndex] as PdfCosStream;
                if (cosStream != null)
                {
                    // The stream position is saved before parsing and restored after it, so later
                    // reads of this stream start where they did before the check.
                    long startPosition = cosStream.InternalStream.Position;
                    colorParser.ParseContent(cosStream.DecodedStream, false, false);
                    cosStream.InternalStream.Position = startPosition;
                }

                // The flags are OR-ed, so a colour kind seen in any one content stream marks the
                // whole page.
                contentsHaveRGBColors = contentsHaveRGBColors || colorParser.CheckLine;
                contentsHaveCMYKColors = contentsHaveCMYKColors || colorParser.ProcessStream;
                contentsHaveGrayColors = contentsHaveGrayColors || colorParser.ClearDirectory;
            }
            // Called once, after every content stream of the page has been parsed.
            colorParser.HandleEndParsing();

			// Gray colours found in the content never cause an error here. RGB or CMYK needs an
			// output profile, and the profile's kind must match the colour kind.
			if((contentsHaveRGBColors == true) || (contentsHaveCMYKColors == true))
			{
				// With no RGB or CMYK profile at all, a single error is raised under the
				// RgbCmykMixIsNotAllowed code, whichever colour kind was found.
				if((validationProfileHasRGB == false) && (validationProfileHasCMYK == false))
				{
					errors.Add(new PdfAException(PdfAError.RgbCmykMixIsNotAllowed, "Page " + pageNumber + ": RGB and/or CMYK colors cannot be used if the document does not include an output profile."));
				}
				else
				{
					// For example, a page using RGB colours in a document whose only intent is
					// CMYK raises the RGB mismatch error here; a page using both kinds with that
					// profile raises only this error.
					if((contentsHaveRGBColors == true) && (validationProfileHasRGB == false))
					{
						errors.Add(new PdfAException(PdfAError.RgbOutputProfileDoesNotMatchDocumentContent, "Page " + pageNumber + ": Page content uses RGB colors but the document Output Profile is not set to RGB."));
					}
					if((contentsHaveCMYKColors == true) && (validationProfileHasCMYK == false))
					{
						errors.Add(new PdfAException(PdfAError.CmykOutputProfileDoesNotMatchDocumentContent, "Page " + pageNumber + ": Page content uses CMYK colors but the document Output Profile is not set to CMYK."));
					}
				}
			}
		}

		void CheckAnnotations(PdfCosDictionary page, int pageNumber, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			// Gets the /Annots array, or null when there is none, in which case the page has no
			// annotation checks.
			PdfCosArray annotations = page.OrderPackage("/Annots", null);
			if(annotations != null)
			{
				// annIndex starts at 0 and is reported as the annotation number in messages.
				for(int annIndex = 0; annIndex < annotations.Length; annIndex++)
				{
					PdfCosDictionary annotation = annotations[annIndex] as PdfCosDictionary;
					string annotationSubtype = annotation.EditComponent("/Subtype", string.Empty);

					// Generic checks run for every annotation. Widgets then get the extra checks
					// below, so one widget can raise errors from both methods.
					CheckAnnotation(annotation, pageNumber, annIndex, saveFormatter, saveFormat, saveFormatName);

					if(annotationSubtype == "/Widget")
					{
						CheckAnnotationWidget(annotation, pageNumber, annIndex, saveFormat, saveFormatName);
					}
				}
			}
		}

		void CheckAnnotation(PdfCosDictionary annotation, int pageNumber, int annotationNumber, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			string annotationType = annotation.EditComponent("/Subtype", string.Empty);
			// Sixteen subtypes are accepted. Any other subtype is reported, and the checks below
			// still run for that annotation.
			bool isAllowedAnnotationType = (annotationType == "/Text" ||
										   annotationType == "/Link" ||
										   annotationType == "/FreeText" ||
										   annotationType == "/Line" ||
										   annotationType == "/Square" ||
										   annotationType == "/Circle" ||
										   annotationType == "/Highlight" ||
										   annotationType == "/Underline" ||
										   annotationType == "/Squiggly" ||
										   annotationType == "/StrikeOut" ||
										   annotationType == "/Stamp" ||
										   annotationType == "/Ink" ||
										   annotationType == "/Popup" ||
										   annotationType == "/Widget" ||
										   annotationType == "/PrinterMark" ||
										   annotationType == "/TrapNet");
			if(isAllowedAnnotationType == false)
			{
				errors.Add(new PdfAException(PdfAError.AnnotationTypeIsNotAllowed, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation type \"" + annotationType + "\" is not allowed in a " + saveFormatName + " document."));
			}

			// The presence of an /AA dictionary on the annotation is enough to raise an error.
			PdfCosDictionary additionalActions = annotation[PdfNames.AA] as PdfCosDictionary;
			if(additionalActions != null)
			{
				errors.Add(new PdfAException(PdfAError.AnnotationAdditionalActionsAreNotAllowed, ""));
			}

			PdfCosDictionary action = annotation[PdfNames.A] as PdfCosDictionary;
			if(action != null)
			{
				string actionType = action.EditComponent("/S", string.Empty);
				// Uses the same six prohibited action types as the catalog open action. A widget
				// with such an action is reported here and also by CheckAnnotationWidget.
				if(IsOpenActionProhibited(actionType))
				{
					errors.Add(new PdfAException(PdfAError.AnnotationActionTypeIsNotAllowed, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation action type \"" + actionType + "\" is not allowed in a " + saveFormatName + " document."));
				}
			}

			if(saveFormat == PdfAFormat.PdfA1b)
			{
				// /CA falls back to 1 when absent. For example, a value of 0.5 is reported, and
				// the check applies only to PdfA1b.
				double opacity = annotation.GenerateMemory("/CA", 1);
				if(opacity < 1)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationOpacityIsNotAllowed, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation opacity cannot be less than 1 in a " + saveFormatName + " document."));
				}
			}

			// The key must be present; the flag tests below run only when it is.
			if(annotation[PdfNames.F] == null)
			{
				errors.Add(new PdfAException(PdfAError.AnnotationFKeyIsMissing, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation F (Flags) key is mandatory in a " + saveFormatName + " document."));
			}
			else
			{
				// Standard annotation flag bits: 1 Invisible, 2 Hidden, 4 Print, 8 NoZoom, 16
				// NoRotate. For example, F = 4 passes for most subtypes, and F = 6 is reported as
				// hidden.
				int flags = annotation.RegisterMemory("/F", 0);
				bool noView = ((flags & 1) == 1);
				if(noView == true)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationIsNotVisible, "Page " + pageNumber + " Annotation " + annotationNumber + ": Invisible annotation is not allowed in a " + saveFormatName + " document."));
				}

				bool hidden = ((flags & 2) == 2);
				if(hidden == true)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationIsHidden, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation cannot be hidden in a " + saveFormatName + " document."));
				}

				// Print must be set, so F = 0 raises the printable error even though no other bit
				// is set.
				bool isPrintable = ((flags & 4) == 4);
				if(isPrintable == false)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationIsNotPrintable, "Page " + pageNumber + " Annotation " + annotationNumber + ": Unprintable annotation is not allowed in a " + saveFormatName + " document."));
				}

				// Text annotations must also have NoZoom and NoRotate set. For example, F = 4
				// raises both errors, while F = 28 (4 + 8 + 16) raises none.
				if(annotationType == "/Text")
				{
					bool noZoom = ((flags & 8) == 8);
					if(noZoom == false)
					{
						errors.Add(new PdfAException(PdfAError.TextAnnotationCanBeZoomed, "Page " + pageNumber + " Annotation " + annotationNumber + ": Text annotation with NoZoom flag set to false is not allowed in a " + saveFormatName + " document."));
					}

					bool noRotate = ((flags & 16) == 16);
					if(noRotate == false)
					{
						errors.Add(new PdfAException(PdfAError.TextAnnotationCanBeRotated, "Page " + pageNumber + " Annotation " + annotationNumber + ": Text annotation with NoRotate flag set to false is not allowed in a " + saveFormatName + " document."));
					}
				}
			}

			// A /C entry that is present but not an array leaves isRgbColor true and raises
			// nothing.
			if(annotation[PdfNames.C] != null)
			{
				bool isRgbColor = true;
				PdfCosArray annotationColor = annotation[PdfNames.C] as PdfCosArray;
				if(annotationColor != null)
				{
					// An array of any length other than 3 is reported. A 3-element array also
					// needs an RGB output profile; for example, [1 0 0] with only a CMYK intent is
					// reported.
					if(annotationColor.Length != 3 || (annotationColor.Length == 3 && !validationProfileHasRGB))
					{
						isRgbColor = false;
					}
				}
				if(isRgbColor == false)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationColorIsNotRgb, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation color must be RGB and document Output Profile must be RGB in a " + saveFormatName + " document."));
				}
			}

			// Same rule as for /C, applied to the interior colour /IC.
			if(annotation[PdfNames.IC] != null)
			{
				bool isRgbColor = true;
				PdfCosArray annotationIColor = annotation[PdfNames.IC] as PdfCosArray;
				if(annotationIColor != null)
				{
					if(annotationIColor.Length != 3 || (annotationIColor.Length == 3 && !validationProfileHasRGB))
					{
						isRgbColor = false;
					}
				}

				if(isRgbColor == false)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationInteriorColorIsNotRgb, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation interior color must be RGB and document Output Profile must be RGB in a " + saveFormatName + " document."));
				}
			}

			//CHECK AP
			PdfCosDictionary AP = annotation[PdfNames.AP] as PdfCosDictionary;
			// An annotation without an /AP dictionary skips all appearance checks here; for
			// widgets, a missing /AP is reported by CheckAnnotationWidget.
			if(AP != null)
			{
				if(AP[PdfNames.N] == null)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationNormalAppearanceIsMissing, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation normal appearance is mandatory in a " + saveFormatName + " document."));
					// Stops the appearance checks, so no appearance resources are inspected for
					// this annotation.
					return;
				}
				else if(AP.Count != 1)
				{
					// Any key besides /N, such as /D or /R, makes the count differ from 1. The
					// normal appearance is still checked afterwards.
					errors.Add(new PdfAException(PdfAError.AnnotationAppearancesAreNotAllowed, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation down and rollover appearances are not allowed in a " + saveFormatName + " document."));
				}

				PdfCosDictionary NAP = AP[PdfNames.N] as PdfCosDictionary;
				if(NAP == null)
				{
					errors.Add(new PdfAException(PdfAError.AnnotationNormalAppearanceIsMissing, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation normal appearance is mandatory in a " + saveFormatName + " document."));
				}
				else
				{
					//a normal appearance with a bbox is a form xobject and its resources are checked directly,
					//otherwise it is a dictionary of appearance states, each of them must be a form xobject.
					if(NAP[PdfNames.BBox] != null)
					{
						PdfCosDictionary resources = NAP[PdfNames.Resources] as PdfCosDictionary;
						CheckPageResources(resources, "Page " + pageNumber +" Annotation " + annotationNumber, saveFormatter, saveFormat, saveFormatName);
					}
					else
					{
						// Each appearance-state entry is checked separately. Its resources are
						// logged under the annotation's name only, without the state key.
						string[] keys = NAP.Keys;
						foreach(string key in keys)
						{
							PdfCosStream stream = NAP[key] as PdfCosStream;
							if(stream == null)
							{
								errors.Add(new PdfAException(PdfAError.AnnotationAppearanceIsInvalid, "Page " + pageNumber + " Annotation " + annotationNumber + ": Annotation normal appearance must be a form XObject in a " + saveFormatName + " document."));
							}
							else
							{
								PdfCosDictionary resources = stream[PdfNames.Resources] as PdfCosDictionary;
								CheckPageResources(resources, "Page " + pageNumber +" Annotation " + annotationNumber, saveFormatter, saveFormat, saveFormatName);
							}
						}
					}
				}
			}
		}

		void CheckAnnotationWidget(PdfCosDictionary annotation, int pageNumber, int annotationNumber, PdfAFormat saveFormat, string saveFormatName)
		{
			// Any /A dictionary on a widget is reported, whatever its action type.
			PdfCosDictionary widgetAction = annotation[PdfNames.A] as PdfCosDictionary;
			if(widgetAction != null)
			{
				errors.Add(new PdfAException(PdfAError.FieldWidgetActionIsNotAllowed, "Page " + pageNumber + " Widget annotation " + annotationNumber + ": Widget action is not allowed in a " + saveFormatName + " document."));
			}

			PdfCosDictionary AP = annotation[PdfNames.AP] as PdfCosDictionary;
			// An /AP dictionary with no entries counts as missing, just like an absent one.
			if((AP == null) || (AP.Count == 0))
			{
				errors.Add(new PdfAException(PdfAError.FieldWidgetAppearanceIsMissing, "Page " + pageNumber + " Widget annotation " + annotationNumber + ": Widget normal appearance is mandatory in a " + saveFormatName + " document."));
			}

			//check the parent fields
			PdfCosDictionary parent = annotation[PdfNames.Parent] as PdfCosDictionary;
			// Walks up the /Parent chain from the widget's direct parent. The widget's own /AA is
			// reported by CheckAnnotation, not here. For example, two ancestors that each carry
			// /AA raise two errors.
			List<PdfCosDictionary> visitedParents = new List<PdfCosDictionary>();
			// The visited list stops the walk if the /Parent links form a cycle.
			while((parent != null) && !ContainsReference(visitedParents, parent))
			{
				visitedParents.Add(parent);
				PdfCosDictionary parentAdditionalActions = parent[PdfNames.AA] as PdfCosDictionary;
				if(parentAdditionalActions != null)
				{
					errors.Add(new PdfAException(PdfAError.FieldWidgetAdditionalActionsAreNotAllowed, "Page " + pageNumber + " Widget annotation " + annotationNumber + ": Widget additional actions are not allowed in a " + saveFormatName + " document."));
				}
				parent = parent[PdfNames.Parent] as PdfCosDictionary;
			}
		}

		//CORE - PAGE RESOURCES CHECK
		
		void CheckPageResources(PdfCosDictionary resources, string logName, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			// A missing dictionary is normal for pages, appearances and XObjects without their own
			// resources.
			if(resources == null)
			{
				return;
			}

			//resources that are already being checked further up the chain are not entered again
			if(ContainsReference(resourcesInProgress, resources))
			{
				return;
			}
			// Pushed before any nested check, so any recursion back into this same dictionary
			// returns early.
			resourcesInProgress.Add(resources);

			//subsection for xobjects
			PdfCosDictionary XObject = resources[PdfNames.XObject] as PdfCosDictionary;
			// XObjects are checked first, and that check recurses into the resources of each
			// XObject.
			if(XObject != null)
			{
				CheckXObjects(XObject, logName, saveFormatter, saveFormat, saveFormatName);
			}

			PdfCosDictionary Font = resources[PdfNames.Font] as PdfCosDictionary;
			if(Font != null)
			{
				CheckFonts(Font, logName, saveFormatter, saveFormatName);
			}

            PdfCosDictionary ExtGState = resources[PdfNames.ExtGState] as PdfCosDictionary;
			if(ExtGState != null)
			{
				CheckExtendedGraphicStates(ExtGState, logName, saveFormat, saveFormatName);
			}

			PdfCosDictionary ColorSpace = resources[PdfNames.ColorSpace] as PdfCosDictionary;
			if(ColorSpace != null)
			{
				CheckColorSpaces(ColorSpace, logName, saveFormatName);
			}

			PdfCosDictionary Pattern = resources[PdfNames.Pattern] as PdfCosDictionary;
			if(Pattern != null)
			{
				CheckPatterns(Pattern, logName, saveFormatter, saveFormat, saveFormatName);
			}

			PdfCosDictionary Shading = resources[PdfNames.Shading] as PdfCosDictionary;
			if(Shading != null)
			{
				CheckShadings(Shading, logName);
			}

			// Removing the last entry is correct because every nested call pushes and pops in
			// strict order before this call pops its own entry.
			resourcesInProgress.RemoveAt(resourcesInProgress.Count - 1);
		}

		/// <summary>
		/// Linear search by object identity rather than Equals, so two distinct dictionaries with
		/// the same content count as different. The lists stay as short as the current nesting
		/// depth.
		/// </summary>
		private static bool ContainsReference(List<PdfCosDictionary> items, PdfCosDictionary item)
		{
			foreach(PdfCosDictionary existing in items)
			{
				if(object.ReferenceEquals(existing, item))
				{
					return true;
				}
			}
			return false;
		}

		//subcore for resources - xobject check
		void CheckXObjects(PdfCosDictionary XObject, string logName, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			// Each XObject key is appended to the log name, giving texts such as "Page 0 Im1".
			string[] xObjectKeys = XObject.Keys;
			foreach(string xKey in xObjectKeys)
			{
				PdfCosStream xObject = XObject[xKey] as PdfCosStream;
				// The soft-mask and transparency-group rules apply only to PdfA1b.
				if(saveFormat == PdfAFormat.PdfA1b)
				{
					CheckXObjectGroup(xObject, logName + " " + xKey, saveFormatName);
				}
					
				// Image and form XObjects each get their own key checks. A /PS subtype is reported
				// directly, and other subtypes get no subtype-specific check.
				string xObjectType = xObject.EditComponent("/Subtype", string.Empty);
				if(xObjectType == "/Image")
				{
					CheckXObjectImage(xObject, logName + " " + xKey, saveFormatName);
				}
				else if(xObjectType == "/Form")
				{
					CheckXObjectForm(xObject, logName + " " + xKey, saveFormatName);
				}
				else if(xObjectType == "/PS")
				{
					errors.Add(new PdfAException(PdfAError.PostScriptFormXObjectIsNotAllowed, logName + " " + xKey + " XObject resource: PostScript form XObject is not allowed in a " + saveFormatName + " document."));
				}

				// Nested resources are checked here for every XObject type. The log name passed on
				// is the outer one, without the XObject key.
				PdfCosDictionary resources = xObject[PdfNames.Resources] as PdfCosDictionary;
				if(resources != null)
				{
					CheckPageResources(resources, logName, saveFormatter, saveFormat, saveFormatName);
				}
			}
		}

		//subsection for xobject - group check
		void CheckXObjectGroup(PdfCosStream currentXObject, string logName, string saveFormatName)
		{
			// Any /SMask value other than /None is reported, and an absent key falls back to /None
			// and passes.
			string SMask = currentXObject.EditComponent("/SMask", "/None");
			if(SMask != "/None")
			{
				errors.Add(new PdfAException(PdfAError.XObjectSoftMaskIsNotAllowed, logName + " XObject Resource: XObject softmask is not allowed in a " + saveFormatName + " document."));
			}

			PdfCosDictionary group = currentXObject[PdfNames.Group] as PdfCosDictionary;
			if(group != null)
			{
				string subtype = group.EditComponent("/S", string.Empty);
				// Only a group whose /S is /Transparency is reported; other group subtypes pass.
				if(subtype == "/Transparency")
				{
					errors.Add(new PdfAException(PdfAError.XObjectTransparencyGroupIsNotAllowed, logName + " XObject Resource: XObject transparency group is not allowed in a " + saveFormatName + " document."));
				}
			}
		}

		void CheckXObjectImage(PdfCosStream currentXObject, string logName, string saveFormatName)
		{
			// The presence of /Alternates or /OPI is enough; their values are not read.
			if(currentXObject[PdfNames.Alternates] != null)
			{
				errors.Add(new PdfAException(PdfAError.ImageAlternatesKeyIsNotAllowed, logName + " XObject Resource: /Alternates key in image XObject is not allowed in a " + saveFormatName + " document."));
			}

			if(currentXObject[PdfNames.OPI] != null)
			{
				errors.Add(new PdfAException(PdfAError.ImageOPIKeyIsNotAllowed, logName + " XObject Resource: /OPI key in image XObject is not allowed in a " + saveFormatName + " document."));
			}

			// Only an explicit true is reported; an absent key falls back to false.
			bool doInterpolate = currentXObject.DisconnectEmulator("/Interpolate", false);
			if(doInterpolate == true)
			{
				errors.Add(new PdfAException(PdfAError.ImageInterpolateKeyIsNotAllowed, logName + " XObject Resource: /Interpolate key in image XObject is not allowed in a " + saveFormatName + " document."));
			}

			// An absent /Intent falls back to /RelativeColorimetric and passes. Any value other
			// than the four standard intents is reported.
			string renderingIntent = currentXObject.EditComponent("/Intent", "/RelativeColorimetric");
			if(renderingIntent != "/RelativeColorimetric" && renderingIntent != "/AbsoluteColorimetric" && renderingIntent != "/Perceptual" && renderingIntent != "/Saturation")
			{
				errors.Add(new PdfAException(PdfAError.ImageRenderingIntentIsNotAllowed, logName + " XObject Resource: /Intent key in image XObject has a value that is not allowed in a " + saveFormatName + " document."));
			}
		}

		void CheckXObjectForm(PdfCosStream currentXObject, string logName, string saveFormatName)
		{
			// Each of the four keys is tested independently, so one form XObject can raise up to
			// four errors.
			if(currentXObject[PdfNames.OPI] != null)
			{
				errors.Add(new PdfAException(PdfAError.XObjectOPIKeyIsNotAllowed, logName + " XObject Resource: /OPI key in form XObject is not allowed in a " + saveFormatName + " document."));
			}

			if(currentXObject[PdfNames.Subtype2] != null)
			{
				errors.Add(new PdfAException(PdfAError.XObjectSubtype2KeyIsNotAllowed, logName + " XObject Resource: /Subtype2 key in form XObject is not allowed in a " + saveFormatName + " document."));
			}

			if(currentXObject[PdfNames.PS] != null)
			{
				errors.Add(new PdfAException(PdfAError.XObjectPSKeyIsNotAllowed, logName + " XObject Resource: /PS key in form XObject is not allowed in a " + saveFormatName + " document."));
			}

			if(currentXObject[PdfNames.Ref] != null)
			{
				errors.Add(new PdfAException(PdfAError.XObjectRefKeyIsNotAllowed, logName + " XObject Resource: /Ref key in form XObject is not allowed in a " + saveFormatName + " document."));
			}
		}

		void CheckFonts(PdfCosDictionary fonts, string logName, bool saveFormatter, string saveFormatName)
		{
			// Each font key is appended to the log name, for example "Page 2 F1".
			string[] fontKeys = fonts.Keys;
			foreach(string fKey in fontKeys)
			{
				PdfCosDictionary aFont = fonts[fKey] as PdfCosDictionary;
				CheckFont(aFont, logName  + " " + fKey, saveFormatter, saveFormatName);
			}
		}

		//subsection for font - font descriptor check
		void CheckFont(PdfCosDictionary currentFont, string logName, bool saveFormatter, string saveFormatName)
		{
			// Fonts without a descriptor are looked up through their first descendant font. After
			// that, currentFont refers to the descendant, so the subtype tests below see
			// /CIDFontType0 or /CIDFontType2 rather than the parent's subtype.
			PdfCosDictionary currentFontDescriptor = currentFont[PdfNames.FontDescriptor] as PdfCosDictionary;
			if(currentFontDescriptor == null)
			{
				PdfCosArray descendantFonts = currentFont[PdfNames.DescendantFonts] as PdfCosArray;
				if(descendantFonts != null)
				{
					currentFont = descendantFonts[0] as PdfCosDictionary;
					if(currentFont != null)
					{
						currentFontDescriptor = currentFont[PdfNames.FontDescriptor] as PdfCosDictionary;
					}
				}
			}

			// A font with no descriptor, either directly or through its first descendant, is
			// reported as a standard base-14 font.
			if(currentFontDescriptor == null)
			{
				errors.Add(new PdfAException(PdfAError.StandardPdfFontIsNotAllowed, logName + " Font Resource: Standard base 14 PDF fonts are not allowed in a " + saveFormatName + " document."));
				return;
			}

			//check if the font is embedded
			bool type1Font = ((currentFontDescriptor[PdfNames.FontFile] as PdfCosStream) == null) ? false : true;
			// The three flags record which of /FontFile, /FontFile2 and /FontFile3 is present as a
			// stream in the descriptor.
			bool trueTypeFont = ((currentFontDescriptor[PdfNames.FontFile2] as PdfCosStream) == null) ? false : true;
			bool openTypeFont = ((currentFontDescriptor[PdfNames.FontFile3] as PdfCosStream) == null) ? false : true;

			string embeddedFontFileSubtype = currentFont.EditComponent("/Subtype", string.Empty);
			// A /Type1 font passes with either /FontFile or /FontFile3 embedded.
			if(embeddedFontFileSubtype == "/Type1" && (openTypeFont == false && type1Font == false))
			{
				errors.Add(new PdfAException(PdfAError.Type1FontIsNotEmbedded, logName + " Font Resource: Type1 font must be embedded in a " + saveFormatName + " document."));
			}

			// /TrueType and /CIDFontType2 fonts need /FontFile2. Save always passes true for the
			// flag, while CopyMenuItem passes whatever its caller gives.
			if(embeddedFontFileSubtype == "/TrueType" || embeddedFontFileSubtype == "/CIDFontType2")
			{
				if(trueTypeFont == false)
				{
					//a missing embedded TrueType font is reported only when the formatter flag is set.
					if(saveFormatter == true)
					{
						errors.Add(new PdfAException(PdfAError.TrueTypeFontIsNotEmbedded, logName + " Font Resource: TrueType font must be embedded in a " + saveFormatName + " document."));
					}
				}
			}

			// A /CIDFontType0 descendant needs /FontFile3. Subtypes not named in these tests get
			// no embedding check.
			if(embeddedFontFileSubtype == "/CIDFontType0" && openTypeFont == false)
			{
				errors.Add(new PdfAException(PdfAError.Type0FontIsNotEmbedded, logName + " Font Resource: Type0 font must be embedded in a " + saveFormatName + " document."));
			}
		}

		void CheckExtendedGraphicStates(PdfCosDictionary ExtGState, string logName, PdfAFormat saveFormat, string saveFormatName)
		{
			string[] extGKeys = ExtGState.Keys;
			foreach(string extGKey in extGKeys)
			{
				// Each graphics-state key is appended to the log name before the single-state
				// check.
				PdfCosDictionary extGStateDict = ExtGState[extGKey] as PdfCosDictionary;
				CheckExtendedGraphicState(extGStateDict, logName + " " + extGKey, saveFormat, saveFormatName);
			}
		}

		//subsection for extended graphic state dictionary
		void CheckExtendedGraphicState(PdfCosDictionary currentExtG, string logName, PdfAFormat saveFormat, string saveFormatName)
		{
			// The presence of /TR is reported for every format, whatever its value.
			if(currentExtG[PdfNames.TR] != null)
			{
				errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateTRKeyIsNotAllowed, logName + " Extended Graphic State Resource: /TR key is not allowed in an extended graphic state in a " + saveFormatName + " document."));
			}

			// /TR2 passes only when it is absent or equal to /Default.
			string TR2 = currentExtG.EditComponent("/TR2", "/Default");
			if(TR2 != "/Default")
			{
				errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateTR2KeyIsNotAllowed, logName + " Extended Graphic State Resource: /TR2 key with a value other than \"Default\" is not allowed in an extended graphic state in a " + saveFormatName + " document."));
			}

			// The same four rendering intents are accepted as for image XObjects, and an absent
			// /RI passes.
			string ri = currentExtG.EditComponent("/RI", "/RelativeColorimetric");
			if(ri != "/RelativeColorimetric" && ri != "/AbsoluteColorimetric" && ri != "/Perceptual" && ri != "/Saturation")
			{
				errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateRenderingIntentIsNotAllowed, logName + " Extended Graphic State Resource: Rendering intent \"" + ri + "\" is not allowed in an extended graphic state in a " + saveFormatName + " document."));
			}

			if(saveFormat == PdfAFormat.PdfA1b)
			{
				// The soft-mask, blend-mode and alpha rules below apply only to PdfA1b.
				string SMask = currentExtG.EditComponent("/SMask", "/None");
				if(SMask != "/None")
				{
					errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateSoftMaskIsNotAllowed, logName + " Extended Graphic State Resource: Softmask is not allowed in an extended graphic state in a " + saveFormatName + " document."));
				}

				// Only /Normal and /Compatible are accepted; for example, /Multiply is reported.
				string bm = currentExtG.EditComponent("/BM", "/Normal");
				if(bm != "/Normal" && bm != "/Compatible")
				{
					errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateBlendModeIsNotAllowed, logName + " Extended Graphic State Resource: Blend mode \"" + bm + "\" is not allowed in an extended graphic state in a " + saveFormatName + " document."));
				}

				double ca = currentExtG.GenerateMemory("/CA", 1);
				// Only exactly 1 passes. Both 0.5 and 1.5 are reported, and an absent key falls
				// back to 1 and passes. The same test is applied to /ca below.
				if(ca < 1 || ca > 1)
				{
					errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateAlphaChannelIsNotAllowed, logName + " Extended Graphic State Resource: Stroke alpha with a value less than 1 is not allowed in an extended graphic state in a " + saveFormatName + " document."));
				}

				double nca = currentExtG.GenerateMemory("/ca", 1);
				if(nca < 1 || nca > 1)
				{
					errors.Add(new PdfAException(PdfAError.ExtendedGraphicStateAlphaChannelIsNotAllowed, logName + " Extended Graphic State Resource: Fill alpha with a value less than 1 is not allowed in an extended graphic state in a " + saveFormatName + " document."));
				}
			}
		}

		void CheckColorSpaces(PdfCosDictionary colorSpaces, string logName, string saveFormatName)
		{
			bool containsRGB = false;
			bool containsCMYK = false;
			bool containsGray = false;

			//checks every separation and device-n colorspace for RGB or CMYK alternates to prevent RGB and CMYK mixing and to check the used color types against the output intent profile.
			string[] csKeys = colorSpaces.Keys;
			// The flags gather over the whole dictionary, so two separate colour spaces can
			// together produce a mix error.
			foreach(string csKey in csKeys)
			{
				// Only entries that come back as arrays are inspected. Entries for which
				// OrderPackage returns null are skipped.
				PdfCosArray colorSpace = colorSpaces.OrderPackage(csKey, null);
				if(colorSpace != null)
				{
					PdfCosName colorSpaceType = colorSpace[0] as PdfCosName;
					if(colorSpaceType != null)
					{
						if((colorSpaceType.Value == "/Separation"))
						{
							// In a Separation array, index 2 holds the alternate space. An
							// alternate that is not a plain name, such as an array-form space,
							// sets no flag.
							PdfCosName alternateColorSpaceType = colorSpace[2] as PdfCosName;
							if(alternateColorSpaceType != null)
							{
								if(alternateColorSpaceType.Value == "/DeviceRGB")
								{
									containsRGB = true;
								}
								if(alternateColorSpaceType.Value == "/DeviceCMYK")
								{
									containsCMYK = true;
								}
							}
						}
						if(colorSpaceType.Value == "/DeviceN")
						{
							// DeviceN arrays also keep the alternate space at index 2, so the same
							// test applies.
							PdfCosName alternateColorSpaceType = colorSpace[2] as PdfCosName;
							if(alternateColorSpaceType != null)
							{
								if(alternateColorSpaceType.Value == "/DeviceRGB")
								{
									containsRGB = true;
								}
								if(alternateColorSpaceType.Value == "/DeviceCMYK")
								{
									containsCMYK = true;
								}
							}
						}
					}
				}
			}

			// For example, one Separation with a /DeviceRGB alternate and one DeviceN with a
			// /DeviceCMYK alternate raise this error. If only an RGB intent exists, they also
			// raise the CMYK mismatch error below.
			if((containsRGB == true) && (containsCMYK == true))
			{
				errors.Add(new PdfAException(PdfAError.RgbCmykMixIsNotAllowed, logName + " ColorSpace Resource: RGB and CMYK colors cannot be used in the same time in a " + saveFormatName + " document."));
			}
			
			//checking against valid output profile
			if(containsGray || containsRGB)
			{
				// RGB alternates require an RGB output intent, independently of the mix check
				// above.
				if(validationProfileHasRGB == false)
				{
					errors.Add(new PdfAException(PdfAError.RgbOutputProfileDoesNotMatchDocumentContent, logName + " ColorSpace Resource: ColorSpace uses RGB colors but the document Output Profile is not set to RGB."));
				}
			}

			// CMYK alternates require a CMYK output intent.
			if(containsGray || containsCMYK)
			{
				if(validationProfileHasCMYK == false)
				{
					errors.Add(new PdfAException(PdfAError.CmykOutputProfileDoesNotMatchDocumentContent, logName + " ColorSpace Resource: ColorSpace uses CMYK colors but the document Output Profile is not set to CMYK."));
				}
			}
		}

		void CheckPatterns(PdfCosDictionary patterns, string logName, bool saveFormatter, PdfAFormat saveFormat, string saveFormatName)
		{
			string[] patKeys = patterns.Keys;
			foreach(string patKey in patKeys)
			{
				// The key is passed through PdfNames.GetMatchingName, and the lookup uses that
				// result rather than the key string itself.
				PdfCosName patternName = PdfNames.GetMatchingName(patKey);
				PdfCosDictionary pattern = patterns[patternName] as PdfCosDictionary;
				// /PatternType falls back to 1, so a pattern without the key is treated as a
				// tiling pattern.
				int patternType = pattern.RegisterMemory("/PatternType", 1);
				switch(patternType)
				{
					case 1: //Tiling Pattern
						// Tiling patterns carry their own resources, which go through the full
						// resource check and can recurse again.
						PdfCosDictionary tilingPatternResources = pattern[PdfNames.Resources] as PdfCosDictionary;
						if(tilingPatternResources != null)
						{
							CheckPageResources(tilingPatternResources, logName + " " + patKey + " Pattern Resource", saveFormatter, saveFormat, saveFormatName);
						}
						break;
					case 2: //Shading
						// For type 2, the pattern's /ExtGState is checked as one graphics state,
						// not as a dictionary of them, and its /Shading goes through the shading
						// colour check. Other pattern types are not checked.
						PdfCosDictionary extGStateResources = pattern[PdfNames.ExtGState] as PdfCosDictionary;
						if(extGStateResources != null)
						{
							CheckExtendedGraphicState(extGStateResources, logName + " " + patKey, saveFormat, saveFormatName);
						}
						PdfCosDictionary shadingResources = pattern[PdfNames.Shading] as PdfCosDictionary;
						if(shadingResources != null)
						{
							CheckShading(shadingResources, logName + " " + patKey);
						}
						break;
				}
			}
		}

		void CheckShadings(PdfCosDictionary shadings, string logName)
		{
			string[] shadKeys = shadings.Keys;
			foreach(string shadKey in shadKeys)
			{
				// Each shading key is appended to the log name before the colour-space test.
				PdfCosDictionary shadingKey = shadings[shadKey] as PdfCosDictionary;
				CheckShading(shadingKey, logName + " " + shadKey);
			}
		}

		void CheckShading(PdfCosDictionary shading, string logName)
		{
			// The shading's /ColorSpace is read as a string and compared against the three device
			// space names.
			string colorSpace = shading.GetKeyValueAsString(PdfNames.ColorSpace, string.Empty);
			// /DeviceGray matches both tests, so it needs both an RGB and a CMYK intent. For
			// example, a gray shading with only an RGB intent raises the CMYK mismatch error.
			if(colorSpace == "/DeviceGray" || colorSpace == "/DeviceRGB")
			{
				if(validationProfileHasRGB == false)
				{
					errors.Add(new PdfAException(PdfAError.RgbOutputProfileDoesNotMatchDocumentContent, logName + " Shading Resource: Shading content uses RGB colors but the document Output Profile is not set to RGB."));
				}
			}
			// /DeviceCMYK needs a CMYK intent, and /DeviceRGB is handled by the test above.
			if(colorSpace == "/DeviceGray" || colorSpace == "/DeviceCMYK")
			{
				if(validationProfileHasCMYK == false)
				{
					errors.Add(new PdfAException(PdfAError.CmykOutputProfileDoesNotMatchDocumentContent, logName + " Shading Resource: Shading content uses CMYK colors but the document Output Profile is not set to CMYK."));
				}
			}
		}

		bool IsOpenActionProhibited(string currentOpenAction)
		{
			// Shared by the catalog open action and annotation /A actions. These six types are
			// refused, and any other type, such as /GoTo or /URI, passes.
			return currentOpenAction == "/Launch" || currentOpenAction == "/Sound" || currentOpenAction == "/Movie" || currentOpenAction == "/ResetForm" || currentOpenAction == "/ImportData" || currentOpenAction == "/JavaScript";
		}
	}
}
