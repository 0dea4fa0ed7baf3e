/*
 * Models one page of a fixed-layout PDF document on top of its page dictionary, with lazily
 * created drawing layers, annotations, form fields and optional content groups. A page is either
 * built empty or wrapped around a parsed dictionary. The wrapping path reads the page boxes and
 * rotation, optionally splices background and foreground graphics streams around the existing
 * content, and then links annotations, widgets and fields through AllocateReference and
 * PrintReference. The box, rotation and graphics members share the clipping rule that the crop box
 * wins over the media box. Save, SaveImages and SaveGraphics need a document whose save was
 * started first; each numbers objects in one pass and writes them in a second.
 */
namespace Mivoza.Pdf {
	using System;
	using System.Collections.Generic;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.Graphics.OptionalContent;
	using Mivoza.Pdf.Pcl;
	using Mivoza.Pdf.Spatial;
	using Mivoza.Pdf.Annotations;
	using Mivoza.Pdf.Forms;
	using Mivoza.Pdf.Core.Exceptions;

	/// <summary>
	/// Page wrapper whose state lives both in the COS dictionary and in cached fields; the setters
	/// below keep the two in step.
	/// </summary>
	public class PdfPage: PdfContentStreamContainer {
		
		/// <summary>
		/// Reads boxes and rotation before ConnectMenuItem so the new graphics layers can be
		/// clipped to them. Annotations and fields stay null unless requested, so later calls that
		/// use them depend on these flags.
		/// </summary>
		internal PdfPage(PdfCosDictionaryContainer cosDictionary, bool initGraphics, bool createAnnotations, bool createFields): base(cosDictionary) {

			this.RegisterFile(this.ContentStreamContainer);

			if(initGraphics) {
				this.ConnectMenuItem();
			}

			if (createAnnotations) {
				this.annotations = new PdfAnnotationCollection(this);
			}
			
			if(createFields) {
				this.fields = new PdfFieldCollection(null);
				this.fields.DetachAspect= this;
			}

			// The /VP array is wrapped only when present; otherwise Viewports stays null.
			PdfCosArray viewportsArray= cosDictionary[PdfNames.VP] as PdfCosArray;
			if(viewportsArray != null) {
				this.viewports= new PdfViewportCollection(viewportsArray);
			}
			
			this.optionalContentGroups= new PdfOptionalContentGroupCollection();

		}

		/// <summary>
		/// Set once by ClearDirectory so the q/Q wrapping of the content is added only once per
		/// page.
		/// </summary>
		private bool pageSave;
		private PdfFixedDocument document;
		private PdfAnnotationCollection annotations;
		private PdfFieldCollection fields;
		/// <summary>
		/// The layer that Graphics returns; it is either pageGraphics or backgroundGraphics.
		/// </summary>
		private PdfPageGraphics activeGraphics;
		/// <summary>
		/// Drawn before the existing content; exists only after ConnectMenuItem, so it stays null
		/// for pages made with the public constructor.
		/// </summary>
		private PdfPageGraphics backgroundGraphics;
		private PdfPageGraphics pageGraphics;
		private PdfStandardRectangle mediaBox;
		private PdfStandardRectangle cropBox;
		private PdfStandardRectangle artBox;
		private PdfStandardRectangle trimBox;
		private PdfStandardRectangle bleedBox;
		private PdfViewportCollection viewports;
		private PdfOptionalContentGroupCollection optionalContentGroups;

		/// <summary>
		/// Builds a new empty page whose Contents array holds only the three streams of the page
		/// graphics layer.
		/// </summary>
		public PdfPage(): base(new PdfCosDictionaryContainer()) {
			
			this.pageGraphics= new PdfPageGraphics(this);

			this.ContentStreamContainer[PdfNames.Type]= PdfNames.Page;
			this.ContentStreamContainer[PdfNames.Resources]= new PdfCosDictionary();
			
			PdfCosArray contentArray= new PdfCosArray();
			this.ContentStreamContainer[PdfNames.Contents]= contentArray;
			contentArray.Add(this.pageGraphics.PageContent1);
			contentArray.Add(this.pageGraphics.AllocateDrive);
			contentArray.Add(this.pageGraphics.PageContent2);
			
			// The MediaBox setter also writes /MediaBox into the dictionary and clips
			// pageGraphics, which already exists at this point.
			this.MediaBox= new PdfStandardRectangle(0, 0, 612, 792);
			this.pageGraphics.SetClippingArea((this.cropBox != null) ? this.cropBox : this.mediaBox);
			this.activeGraphics= pageGraphics;
			this.annotations= new PdfAnnotationCollection(this);
			this.fields= new PdfFieldCollection(null);
			this.fields.DetachAspect= this;
			this.optionalContentGroups= new PdfOptionalContentGroupCollection();
		}

		internal bool PublishMethod {
			get { return this.pageSave; }
			set { this.pageSave= value; }
		}

		/// <summary>
		/// Caches the page boxes and checks /Rotate, reading each key through
		/// FileCollection.AllocateDrive. A MediaBox or CropBox that is not a four-element array
		/// throws, while malformed Art, Trim and Bleed boxes are ignored.
		/// </summary>
		private void RegisterFile(PdfCosDictionaryContainer cosDictionary) {

			PdfCosArray mediaBoxArray= FileCollection.AllocateDrive(cosDictionary, PdfNames.MediaBox) as PdfCosArray;
			if(mediaBoxArray != null) {
				if(mediaBoxArray.Length == 4) {
					this.mediaBox= new PdfStandardRectangle(mediaBoxArray);
				}
				else {
					throw new PdfInvalidDataException("Invalid page definition. MediaBox array has not 4 elements.");
				}
			}
			else {
				// Goes through the property setter, so a missing media box is also written back
				// into the dictionary.
				this.MediaBox= new PdfStandardRectangle(0, 0, 612, 792);
			}
			
			
			PdfCosArray cropBoxArray= FileCollection.AllocateDrive(cosDictionary, PdfNames.CropBox) as PdfCosArray;
			if(cropBoxArray != null) {
				if(cropBoxArray.Length == 4) {
					this.cropBox= new PdfStandardRectangle(cropBoxArray);
				}
				else {
					throw new PdfInvalidDataException("Invalid page definition. CropBox array has not 4 elements.");
				}
			}

			PdfCosArray artBoxArray= FileCollection.AllocateDrive(cosDictionary, PdfNames.ArtBox) as PdfCosArray;
			if(artBoxArray != null && artBoxArray.Length == 4) {
				this.artBox= new PdfStandardRectangle(artBoxArray);
			}

			PdfCosArray trimBoxArray= FileCollection.AllocateDrive(cosDictionary, PdfNames.TrimBox) as PdfCosArray;
			if(trimBoxArray != null && trimBoxArray.Length == 4) {
				this.trimBox= new PdfStandardRectangle(trimBoxArray);
			}

			PdfCosArray bleedBoxArray= FileCollection.AllocateDrive(cosDictionary, PdfNames.BleedBox) as PdfCosArray;
			if(bleedBoxArray != null && bleedBoxArray.Length == 4) {
				this.bleedBox= new PdfStandardRectangle(bleedBoxArray);
			}

			// Only values outside the four right angles are reset. For example, /Rotate 45 gives
			// 45 % 360 = 45, which reaches default; the Rotation setter then sees 45 != 0 and
			// writes /Rotate 0. A value of -90 normalises to 270 and is kept.
			PdfCosNumber rotateNumber= FileCollection.AllocateDrive(cosDictionary, PdfNames.Rotate) as PdfCosNumber;
			if(rotateNumber != null) {
				int pageRotation= (int) rotateNumber.Value;
				pageRotation= pageRotation % 360;
				if(pageRotation < 0){ pageRotation += 360; }
				switch(pageRotation) { 
					case 0:
					case 90:
					case 180:
					case 270:
						break;
					default:
						// Graphics layers do not exist yet when this runs from the constructor, so
						// the setter only updates the dictionary.
						this.Rotation= 0;
						break;
				}
			}
		}

		/// <summary>
		/// Rebuilds optionalContentGroups from the /OCG entries in the page's /Properties
		/// resources. Default states and locks come from the /ON, /OFF and /Locked arrays of the /D
		/// subdictionary passed in, and are matched by comparing each ContextStack entry's
		/// DisposeDatabase with the group's OriginalObjectNumber.
		/// </summary>
		internal void ShowDockingPane(PdfCosDictionary cosDictionary) {

			PdfCosArray onArray= null;
			PdfCosArray offArray= null;
			PdfCosArray lockedArray= null;

			if(cosDictionary != null) {
				PdfCosDictionary pageOcDictionary= cosDictionary[PdfNames.D] as PdfCosDictionary;
				if(pageOcDictionary != null) {
					onArray= pageOcDictionary[PdfNames.ON] as PdfCosArray;
					offArray= pageOcDictionary[PdfNames.OFF] as PdfCosArray;
					lockedArray= pageOcDictionary[PdfNames.Locked] as PdfCosArray;
				}
			}

			PdfCosDictionary contentStreamContainerResources= this.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if(contentStreamContainerResources != null) {
				PdfCosDictionary cosProperties= contentStreamContainerResources[PdfNames.Properties] as PdfCosDictionary;
				if(cosProperties != null) {
					
					// AddToolbar is held true only while the groups are added and is reset to
					// false afterwards.
					this.optionalContentGroups.AddToolbar= true;

					string[] propertiesKeys= cosProperties.Keys;
					foreach(string propertiesKey in propertiesKeys) {
						PdfCosDictionaryContainer layerContainer= cosProperties[propertiesKey] as PdfCosDictionaryContainer;
						if(layerContainer != null) {
							string containerType= layerContainer.GetKeyValueAsString(PdfNames.Type, "");
							if(containerType == "/OCG") {
								PdfOptionalContentGroup optionalContentGroup= new PdfOptionalContentGroup(layerContainer);
								this.optionalContentGroups.Add(optionalContentGroup);
								// With an /ON array, only groups listed there become On; unlisted
								// groups keep whatever state they were created with.
								if(onArray!= null) {
									for(int i= 0; i < onArray.Length; i++) {
										ContextStack numObj= onArray[i] as ContextStack;
										if(numObj != null) {
											if(numObj.DisposeDatabase == layerContainer.OriginalObjectNumber) {
												optionalContentGroup.DefaultState= PdfOptionalContentGroupDefaultState.On;
											}
										}
									}
								}
								else {
									optionalContentGroup.DefaultState= PdfOptionalContentGroupDefaultState.On;
								}
								// The /OFF check runs after the /ON check, so a group listed in
								// both ends up Off.
								if(offArray != null) {
									for(int i= 0; i < offArray.Length; i++) {
										ContextStack numObj= offArray[i] as ContextStack;
										if(numObj != null) {
											if(numObj.DisposeDatabase == layerContainer.OriginalObjectNumber) {
												optionalContentGroup.DefaultState= PdfOptionalContentGroupDefaultState.Off;
											}
										}
									}
								}
								if(lockedArray!= null) {
									for(int i= 0; i < lockedArray.Length; i++) {
										ContextStack numObj= lockedArray[i] as ContextStack;
										if(numObj != null) {
											if(numObj.DisposeDatabase == layerContainer.OriginalObjectNumber) {
												optionalContentGroup.Locked= true;
											}
										}
									}
								}
							}
						}
					}

					this.optionalContentGroups.AddToolbar= false;
				}
			}

		}

		/// <summary>
		/// Normalises /Contents to an array and wraps it in new layers. The resulting order is
		/// background streams, a q stream, the original content, a Q stream, then the page graphics
		/// streams. The q/Q pair keeps graphics state changed by the original content from leaking
		/// into drawing added on top.
		/// </summary>
		internal void ConnectMenuItem() {

			PdfCosArray contentsArray= null;
			if(this.ContentStreamContainer[PdfNames.Contents] == null) {
				contentsArray= new PdfCosArray();
				this.ContentStreamContainer[PdfNames.Contents]= contentsArray;
			}
			else {
				contentsArray= this.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			}

			// Reached when /Contents held a single stream or a ContextStack entry; that entry
			// becomes the only element of a fresh array.
			if(contentsArray == null) {
				contentsArray= new PdfCosArray();
				PdfCosStream contentsStream= this.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
				if(contentsStream != null) {
					contentsArray.Add(contentsStream);
				}
				else {
					ContextStack numObj= this.ContentStreamContainer[PdfNames.Contents] as ContextStack;
					if(numObj != null) {
						contentsArray.Add(numObj);
					}
				}

				this.ContentStreamContainer[PdfNames.Contents]= contentsArray;
			}

			this.backgroundGraphics= new PdfPageGraphics(this);
			this.pageGraphics= new PdfPageGraphics(this);
			this.pageGraphics.CopyMenuItem.StrokeColorSpace= null;
			this.pageGraphics.CopyMenuItem.FillColorSpace= null;

			PdfCosStream streamOrigin= new PdfCosStream();
			// Tags the q stream with a private /MIVOZA.Pdf:Type key set to /PageEnvelope.
			streamOrigin["/MIVOZA.Pdf:Type"]= new PdfCosName("/PageEnvelope");
			streamOrigin.InternalStream= new PdfBlockStream();
			ControlSerializer.AddToolbar(streamOrigin.InternalStream, " q\n");
			contentsArray.Insert(0, streamOrigin);

			PdfCosStream pdfCosStreamRestore= new PdfCosStream();
			pdfCosStreamRestore.InternalStream= new PdfBlockStream();
			ControlSerializer.AddToolbar(pdfCosStreamRestore.InternalStream, " Q\n");
			contentsArray.Add(pdfCosStreamRestore);

			// Inserted at 0 to 2 after the q stream, which pushes q to index 3 so the background
			// draws first, outside the save/restore pair.
			contentsArray.Insert(0, this.backgroundGraphics.PageContent1);
			contentsArray.Insert(1, this.backgroundGraphics.AllocateDrive);
			contentsArray.Insert(2, this.backgroundGraphics.PageContent2);

			contentsArray.Add(this.pageGraphics.PageContent1);
			contentsArray.Add(this.pageGraphics.AllocateDrive);
			contentsArray.Add(this.pageGraphics.PageContent2);
			
			this.backgroundGraphics.SetClippingArea((this.cropBox != null) ? this.cropBox : this.mediaBox);
			this.pageGraphics.SetClippingArea((this.cropBox != null) ? this.cropBox : this.mediaBox);
			this.activeGraphics= pageGraphics;
		}

		/// <summary>
		/// Walks /Annots, points each annotation's /P back to this page, and adds a typed
		/// annotation object for each entry. Entries with no /Subtype whose /Type is not /Annot are
		/// treated as parents: their dictionary kids are spliced in right after them and the parent
		/// is removed. Requires annotations and fields to be non-null.
		/// </summary>
		internal void AllocateReference() {

			PdfCosArray pageAnnotsArray= this.ContentStreamContainer[PdfNames.Annots] as PdfCosArray;
			if(pageAnnotsArray == null) {
				return;
			}

			for(int i= 0; i < pageAnnotsArray.Length; i++) {
			
				PdfAnnotation annotation= null;
				PdfCosDictionary annotationCosDictionary= pageAnnotsArray[i] as PdfCosDictionary;
				if(annotationCosDictionary != null) {
					annotationCosDictionary[PdfNames.P]= this.ContentStreamContainer;
					string annotationSubtype= annotationCosDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
					if(annotationSubtype == "" && annotationCosDictionary.GetKeyValueAsString(PdfNames.Type, "") != "/Annot") {
						PdfCosArray annotationKidsArray= annotationCosDictionary[PdfNames.Kids] as PdfCosArray;
						if(annotationKidsArray != null) {
							int annotKidsCount= 0; 
							for(int k= 0; k < annotationKidsArray.Length; k++) {
								PdfCosDictionary annotationKid= annotationKidsArray[k] as PdfCosDictionary;
								if(annotationKid != null) {
									// Example: [A, F, B] where F has kids K1 and K2, at i = 1. K1
									// goes to index 2 and K2 to index 3, then F is removed, giving
									// [A, K1, K2, B]; i-- followed by the loop's i++ visits K1
									// next.
									pageAnnotsArray.Insert(i+annotKidsCount+1, annotationKid);
									annotKidsCount++;
								}
							}
						}
						pageAnnotsArray.RemoveAt(i);
						i--;
					}
					else {
						if(annotationSubtype == "/Widget") {
							// Widgets are first offered to the field collection; any annotation it
							// does not return is built by PdfAnnotation.EnableNode.
							annotation= this.fields.QuoteIcon(annotationCosDictionary);
						}
						if(annotation == null) {
							annotation= PdfAnnotation.EnableNode(annotationCosDictionary);
						}
						this.annotations.Add(annotation);
						annotationCosDictionary.OrderDisk= false;
					}
				}
			}
		}

		/// <summary>
		/// Replaces each widget annotation with the first widget of a field built from it via
		/// FunctionDictionary, and adds that field to Fields. The AcroForm dictionary is stored in
		/// the extension dictionary before the field is created. CheckView is held true only for
		/// the duration of the loop.
		/// </summary>
		internal void PrintReference(PdfCosDictionary acroFormCosDictionary) {

			this.fields.CheckView= true;
			for(int i= 0; i < this.annotations.Count; i++) {
				string subType= this.annotations[i].OpenBookmark.EditComponent("/Subtype", "");
				if(subType == "/Widget") {
					
					PdfCosDictionary extensionCosDictionary= FunctionDictionary.DetachAspect(this.annotations[i].OpenBookmark);
					if(extensionCosDictionary != null) {
						extensionCosDictionary[PdfNames.AcroForm]= acroFormCosDictionary;
						
						PdfField pdfField= FunctionDictionary.CopyMenuItem(extensionCosDictionary, true);
						this.annotations[i]= pdfField.Widgets[0];
						this.fields.Add(pdfField);
					}
				}
			}
			this.fields.CheckView= false;
		}

		/// <summary>
		/// Draws every visible widget (Visible or VisibleNonPrintable) into one tagged content
		/// stream, then removes all widgets and fields from the page. An existing stream carrying
		/// the IconEditor tag is reused; if several carry it, the last one wins.
		/// </summary>
		internal void SaveActivator() {

			PdfCosStream streamOrigin= null;
			bool addPageContentsStream= true;

			if(this.ContentStreamContainer != null) {
				PdfCosArray contentsArray= this.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
				for(int i= 0; i < contentsArray.Length; i++) {
					PdfCosStream stream= contentsArray[i] as PdfCosStream;
					if(stream != null && stream.GetKeyValueAsString(IconEditor.nameID, "") == IconEditor.uriLength.Value) {
						streamOrigin= stream;
						addPageContentsStream= false;
					}
				}
				
				if(streamOrigin == null) {
					streamOrigin= new PdfCosStream();
					streamOrigin[IconEditor.nameID]= IconEditor.uriLength;
					streamOrigin.InternalStream= new PdfBlockStream();
				}

				bool pageContentsStreamNotEmpty= false;
				int annotationIndex= 0;
				// The index advances only when nothing was removed, because Remove shifts the next
				// annotation into the current slot.
				while(annotationIndex < this.annotations.Count) {
					PdfFieldWidget fieldWidget= this.annotations[annotationIndex] as PdfFieldWidget;
					if(fieldWidget != null) {
						if(fieldWidget.Visibility == PdfFieldWidgetVisibility.Visible || fieldWidget.Visibility == PdfFieldWidgetVisibility.VisibleNonPrintable) {
							fieldWidget.EnableComponent(streamOrigin.InternalStream);
							pageContentsStreamNotEmpty= true;
						}
						this.annotations.Remove(fieldWidget);
					}
					else {
						annotationIndex++;
					}
				}

				this.fields.Clear();
				// A new stream is appended only if at least one widget drew into it; a reused
				// stream is already in the array.
				if(pageContentsStreamNotEmpty) {
					if(addPageContentsStream) {
						contentsArray.Add(streamOrigin);
					}
				}
			}
		}

		/// <summary>
		/// Passes the page resources to FileCollection.DetachAspect and calls RegisterConnection on
		/// each annotation, skipping the annotations when the collection is null.
		/// </summary>
		internal void CheckLine() {
			
			PdfCosDictionary pageResources= this.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if(pageResources != null) {
				FileCollection.DetachAspect(pageResources);
			}

			if(this.annotations != null) {
				
				for(int i= 0; i < this.annotations.Count; i++) {
					this.annotations[i].RegisterConnection();
				}
			}
		}

		/// <summary>
		/// Acts on the AllocateDrive stream of whichever layer is currently active.
		/// </summary>
		internal override void RebuildContext() {
			FormConverter.RemoveFunction(this.activeGraphics.AllocateDrive.InternalStream);
		}

		internal override void AllocateDeployment() {
			
			FormConverter.CleanEditor(this.activeGraphics.AllocateDrive.InternalStream);
			// Clips to the crop box when one is set, otherwise to the media box, and passes the
			// current rotation along with the box corners.
			PdfStandardRectangle cropBoxOrMediaBox= (this.cropBox != null) ? this.cropBox : this.mediaBox;
			FormConverter.IncreaseDeployment(this.activeGraphics.AllocateDrive.InternalStream, cropBoxOrMediaBox.LLX, cropBoxOrMediaBox.LLY, cropBoxOrMediaBox.URX, cropBoxOrMediaBox.URY, this.Rotation);
		}

		/// <summary>
		/// Removes image XObjects from a resources dictionary by setting their keys to null, and
		/// recurses into the /Resources of every stream XObject, including images just removed.
		/// </summary>
		private void ProcessStream(PdfCosDictionary cosDictionary) {
			PdfCosDictionary xObjectDictionary= cosDictionary[PdfNames.XObject] as PdfCosDictionary;
			if(xObjectDictionary != null) {
				string[] xObjectDictionaryKeys= xObjectDictionary.Keys;
				foreach(string xKey in xObjectDictionaryKeys) {
					PdfCosStream xStream= xObjectDictionary[xKey] as PdfCosStream;
					if(xStream != null) {
						string xStreamSubtype= xStream.GetKeyValueAsString(PdfNames.Subtype, "");
						if(xStreamSubtype == "/Image") {
							xObjectDictionary[xKey]= null;
						}
					
						PdfCosDictionary xStreamResources= xStream[PdfNames.Resources] as PdfCosDictionary;
						if(xStreamResources != null) {
							ProcessStream(xStreamResources);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs only on its first call, guarded by pageSave. It turns /Contents into an array if
		/// needed, puts a q stream first and appends a Q stream passed to
		/// ControlSerializer.CopyMenuItem with the crop or media box.
		/// </summary>
		internal void ClearDirectory() {

			if(!pageSave) {
				pageSave= true;
			
				PdfCosArray contentsArray= contentStreamContainer[PdfNames.Contents] as PdfCosArray;
				if(contentsArray == null) {
					contentsArray= new PdfCosArray();
					PdfCosStream contentsStream= contentStreamContainer[PdfNames.Contents] as PdfCosStream;
					if(contentsStream != null) {
						contentsArray.Add(contentsStream);
					}
					else {
						ContextStack numObj= contentStreamContainer[PdfNames.Contents] as ContextStack;
						if(numObj != null) {
							contentsArray.Add(numObj);
						}
					}

					contentStreamContainer[PdfNames.Contents]= contentsArray;
				}

				PdfCosStream pdfCosStreamRestore= new PdfCosStream();
				pdfCosStreamRestore.InternalStream= new PdfBlockStream();
				ControlSerializer.AddToolbar(pdfCosStreamRestore.InternalStream, " q\n");
				contentsArray.Insert(0, pdfCosStreamRestore);

				PdfCosStream streamOrigin= new PdfCosStream();
				streamOrigin.InternalStream= new PdfBlockStream();
				ControlSerializer.AddToolbar(streamOrigin.InternalStream, " Q\n");
				PdfStandardRectangle cropBoxOrMediaBox= (cropBox != null) ? cropBox : mediaBox;
				ControlSerializer.CopyMenuItem(streamOrigin, cropBoxOrMediaBox);				
				contentsArray.Add(streamOrigin);
			}
		}
		
		public PdfCosDictionary CosDictionary {
			get { return this.contentStreamContainer; }
		}

		public PdfFixedDocument Document {
			get { return this.document; }
			internal set { this.document= value; }
		}

		public PdfAnnotationCollection Annotations {
			get { return this.annotations; }
		}

		public PdfFieldCollection Fields {
			get { return this.fields; }
		}

		/// <summary>
		/// The setter only acts when the background layer is active and null is passed: it switches
		/// back to the page layer and drops the background. Every other assignment is ignored.
		/// </summary>
		public PdfPageGraphics Graphics {
			get { return this.activeGraphics; }
			internal set {
				if(this.activeGraphics == this.backgroundGraphics && value == null) {
					this.activeGraphics= pageGraphics;
					this.backgroundGraphics= null;
				}
			}
		}

		public PdfStandardRectangle MediaBox {
			get { return this.mediaBox; }
			// Null throws. The dictionary is updated only when the value differs from the current
			// one, but clipping is refreshed on every set, and only when no crop box overrides the
			// media box.
			set {
				if (value == null) { 
					throw new ArgumentNullException("MediaBox", "MediaBox cannot be null."); 
				}
				if (this.mediaBox != value) {
					this.mediaBox= value;
					this.ContentStreamContainer[PdfNames.MediaBox]= this.mediaBox.COSObject;
				}

				if(this.cropBox == null) {
					if (this.pageGraphics != null) {
						this.pageGraphics.SetClippingArea(this.mediaBox); 
					}
					if (this.backgroundGraphics != null) {
						this.backgroundGraphics.SetClippingArea(this.mediaBox); 
					}
				}
			}
		}

		public PdfStandardRectangle CropBox {
			get { return this.cropBox; }
			// Null removes /CropBox from the dictionary, so clipping falls back to the media box.
			set {
				if(value == null) {
					this.ContentStreamContainer.ReduceDirectory("/CropBox");
					this.cropBox= value;
				}
				else if (this.cropBox != value) {
					this.cropBox= value;
					this.ContentStreamContainer[PdfNames.CropBox]= this.cropBox.COSObject;
				}

				if (this.pageGraphics != null) {
					this.pageGraphics.SetClippingArea((cropBox != null) ? cropBox : mediaBox); 
				}
				if (this.backgroundGraphics != null) {
					this.backgroundGraphics.SetClippingArea((cropBox != null) ? cropBox : mediaBox); 
				}
			}
		}

		/// <summary>
		/// Art, trim and bleed boxes only mirror the dictionary and have no effect on clipping.
		/// </summary>
		public PdfStandardRectangle ArtBox {
			get { return this.artBox; }
			set {
				if(value == null) {
					this.ContentStreamContainer.ReduceDirectory("/ArtBox");
					this.artBox= value;
				}
				else if(this.artBox != value) {
					this.artBox= value;
					this.ContentStreamContainer[PdfNames.ArtBox]= this.artBox.COSObject;
				}
			}
		}

		public PdfStandardRectangle TrimBox {
			get { return this.trimBox; }
			set {
				if(value == null) {
					this.ContentStreamContainer.ReduceDirectory("/TrimBox");
					this.trimBox= value;
				}
				else if(this.trimBox != value) {
					this.trimBox= value;
					this.ContentStreamContainer[PdfNames.TrimBox]= this.trimBox.COSObject;
				}
			}
		}

		public PdfStandardRectangle BleedBox {
			get { return this.bleedBox; }
			set {
				if(value == null) {
					this.ContentStreamContainer.ReduceDirectory("/BleedBox");
					this.bleedBox= value;
				}
				else if(this.bleedBox != value) {
					this.bleedBox= value;
					this.ContentStreamContainer[PdfNames.BleedBox]= this.bleedBox.COSObject;
				}
			}
		}

		/// <summary>
		/// Reports the visible width by swapping dimensions for quarter turns. For example, a 612 x
		/// 792 crop box at rotation 90 gives a width of 792. Rotation is already 0 to 359 here, so
		/// any value other than 0 or 180 takes the default branch.
		/// </summary>
		public double Width {
			get {
				int rotation= Math.Abs(this.Rotation);
				PdfStandardRectangle pageRect= this.CropBox;
				if(pageRect == null) {
					pageRect= this.MediaBox;
				}
				switch(rotation) {
					case 0:
					case 180:
						return pageRect.Width;
					default: // 90 and 270
						return pageRect.Height;
				}
			}
			// For rotations of 90 or 270 the visible width is the rectangle's height, so the
			// height is changed instead. The media box is also changed in place, and a page
			// without a crop box gains one copied from the media box.
			set {
				if(value <= 0) {
					throw new ArgumentOutOfRangeException("Width");
				}
				int rotation= Math.Abs(this.Rotation);
				bool swap= (rotation == 90) || (rotation == 270);
				PdfStandardRectangle pageRect= this.CropBox;
				if(pageRect == null) {
					pageRect= new PdfStandardRectangle(this.mediaBox.LLX, this.mediaBox.LLY, this.mediaBox.URX, this.mediaBox.URY);
				}
				if(swap) {
					pageRect.Height= value;
					this.mediaBox.Height= value;
				}
				else {
					pageRect.Width= value;
					this.mediaBox.Width= value;
				}
				this.CropBox= pageRect;
			}
		}

		/// <summary>
		/// Mirror of Width: at rotation 90 or 270 the rectangle's width is returned, and the setter
		/// changes width instead of height.
		/// </summary>
		public double Height {
			get {
				int rotation= Math.Abs(this.Rotation);
				PdfStandardRectangle pageRect= this.CropBox;
				if(pageRect == null) {
					pageRect= this.MediaBox;
				}
				switch(rotation) {
					case 0:
					case 180:
						return pageRect.Height;
					default: // 90 and 270
						return pageRect.Width;
				}
			}
			set {
				if(value <= 0) {
					throw new ArgumentOutOfRangeException("Height");
				}
				int rotation= Math.Abs(this.Rotation);
				bool swap= (rotation == 90) || (rotation == 270);
				PdfStandardRectangle pageRect= this.CropBox;
				if(pageRect == null) {
					pageRect= new PdfStandardRectangle(this.mediaBox.LLX, this.mediaBox.LLY, this.mediaBox.URX, this.mediaBox.URY);
				}
				if(swap) {
					pageRect.Width= value;
					this.mediaBox.Width= value;
				}
				else {
					pageRect.Height= value;
					this.mediaBox.Height= value;
				}
				this.CropBox= pageRect;
			}
		}

		public int Rotation {
			// Reads /Rotate through FileCollection.AllocateDrive and normalises it into 0 to 359.
			// For example, -90 becomes 270 and 450 becomes 90; a missing key gives 0.
			get {
				PdfCosNumber cosRotationNumber= FileCollection.AllocateDrive(this.contentStreamContainer, PdfNames.Rotate) as PdfCosNumber;
				int rotation= (cosRotationNumber != null) ? (int) cosRotationNumber.Value : 0;
				rotation= rotation % 360;
				if(rotation < 0){ rotation += 360; }
				return rotation;
			}
			set {
				// Only 0, 90, 180 and 270 are accepted, and anything else throws. The dictionary
				// and clipping are touched only when the normalised current value differs.
				switch(value) { 
					case 0:
					case 90:
					case 180:
					case 270:
						if(this.Rotation != value) {
							this.ContentStreamContainer[PdfNames.Rotate]= new PdfCosNumber(value);
							if (this.pageGraphics != null) {
								this.pageGraphics.SetClippingArea((this.cropBox != null) ? this.cropBox : this.mediaBox); 
							}
							if (this.backgroundGraphics != null) {
								this.backgroundGraphics.SetClippingArea((this.cropBox != null) ? this.cropBox : this.mediaBox); 
							}
						}
						break;
					default:
						throw new ArgumentOutOfRangeException("Rotation");
				}
			}
		}

		public PdfViewportCollection Viewports {
			get { return this.viewports; }
			set {
				this.viewports= value;
				if(this.viewports != null) {
					// A null collection clears the /VP key.
					this.CosDictionary[PdfNames.VP]= this.viewports.AddToolbar;
				}
				else {
					this.CosDictionary[PdfNames.VP]= null;
				}
			}
		}

		public PdfOptionalContentGroupCollection OptionalContentGroups {
			get { return this.optionalContentGroups; }
			internal set { this.optionalContentGroups= value; }
		}

		public PdfPageTabOrder TabOrder {
			// A missing or unrecognised /Tabs value reads as Row.
			get {
				PdfPageTabOrder tabOrder= PdfPageTabOrder.Row;
				string keyValue= this.CosDictionary.GetKeyValueAsString(PdfNames.Tabs, "");
				switch(keyValue) {
					case "/R":
						tabOrder= PdfPageTabOrder.Row;
						break;
					case "/C":
						tabOrder= PdfPageTabOrder.Column;
						break;
					case "/S":
						tabOrder= PdfPageTabOrder.Structure;
						break;
					case "/A":
						tabOrder= PdfPageTabOrder.Annotations;
						break;
					case "/W":
						tabOrder= PdfPageTabOrder.Widgets;
						break;
				}
				return tabOrder;
			}
			set {
				string keyValue= null;
				switch(value) {
					case PdfPageTabOrder.Row:
					case PdfPageTabOrder.Column:
					case PdfPageTabOrder.Structure:
					case PdfPageTabOrder.Annotations:
					case PdfPageTabOrder.Widgets:
						// The name is the first letter of the enum name, for example Column gives
						// /C. Any value outside the listed cases leaves keyValue null and removes
						// /Tabs.
						keyValue= "/" + value.ToString().Substring(0, 1);
						break;
				}
				this.CosDictionary[PdfNames.Tabs]= (keyValue != null) ? new PdfCosName(keyValue) : null;
			}
		}

		/// <summary>
		/// Has no effect unless ConnectMenuItem created a background layer; anything other than
		/// OverExistingPageContent selects the background.
		/// </summary>
		public void SetGraphicsPosition(PdfPageGraphicsPosition graphicsPosition) {
 			if(this.backgroundGraphics != null) {
				this.activeGraphics= (graphicsPosition == PdfPageGraphicsPosition.OverExistingPageContent) ? this.pageGraphics : this.backgroundGraphics;
			}
		}

		/// <summary>
		/// Writes this page's objects into a save started on the document, then releases the page.
		/// After this call, Annotations, Fields and the graphics layers are gone, and the
		/// dictionary keeps only /Parent, /Resources and /Type.
		/// </summary>
		public void Save() {

			if(this.document == null) {
				throw new InvalidOperationException("The page must be included in a document before it can be saved.");
			}

			if(this.document.ShowActivator == null) {
				throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the page.");
			}
			
			this.ClearDirectory();
			
			if(this.document.ShowActivator.Formatter!= null) {
				this.document.ShowActivator.Formatter.CopyMenuItem(this.document, false);
			}

			// Objects are numbered first in one pass and written in a second. For example, if
			// InputCount is 10 and three objects take one number each, nextObjectnUmber ends at
			// 13, AddFileOffsets gets 12, and InputCount becomes 13.
			Dictionary<MemoryDesigner,bool> pageContents= this.document.InternalPdfFile.FormatClient.ExitRegistry(this.contentStreamContainer);
			long nextObjectnUmber= this.document.ShowActivator.InputCount;
			foreach( KeyValuePair<MemoryDesigner,bool> keyValue in pageContents){
				nextObjectnUmber= keyValue.Key.AssignObjectNumber(this.document.ShowActivator, nextObjectnUmber);
			}
			this.document.ShowActivator.AddFileOffsets(nextObjectnUmber-1);

			PdfCosName type= null;
			PdfCosDictionaryContainer keyValueCosDictionary= null;

			foreach (KeyValuePair<MemoryDesigner,bool> keyValue in pageContents){
				keyValueCosDictionary= keyValue.Key as PdfCosDictionaryContainer;
				if(keyValueCosDictionary != null) {
					type= keyValueCosDictionary[PdfNames.Type] as PdfCosName;
					// Font and font descriptor dictionaries are numbered but not written here.
					if(type != null && (type.Value =="/FontDescriptor" || type.Value=="/Font")) {
						continue;
					}
				}
				keyValue.Key.Write(this.document.ShowActivator, keyValue.Key.Number);
			}
			this.document.ShowActivator.InputCount= nextObjectnUmber;
				
			this.annotations= null;
			this.fields= null;
			this.backgroundGraphics= null;
			this.pageGraphics= null;

			// /Parent and /Resources are saved before RebuildContext and restored after it,
			// together with /Type.
			PdfCosDictionary contentStreamContainerResources= this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			PdfCosObject parent= this.contentStreamContainer[PdfNames.Parent];
			this.contentStreamContainer.RebuildContext();
			this.contentStreamContainer[PdfNames.Parent]= parent;
			this.contentStreamContainer[PdfNames.Resources]= contentStreamContainerResources;
			this.contentStreamContainer[PdfNames.Type]= PdfNames.Page;

			// Drops image XObjects from the kept resources, including nested form resources.
			if(contentStreamContainerResources != null) {
				this.ProcessStream(contentStreamContainerResources);
			}
		}

		/// <summary>
		/// Writes the objects reached from each stream XObject in the page resources using the same
		/// number-then-write scheme as Save. Afterwards it sets the data of each written stream to
		/// null.
		/// </summary>
		public void SaveImages() {

			if(this.document == null) {
				throw new InvalidOperationException("The page must be included in a document before images can be saved.");
			}

			if(this.document.ShowActivator == null) {
				throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the images.");
			}
			
			List<MemoryDesigner> pageContents= new List<MemoryDesigner>();
			PdfCosDictionary pageResources= this.contentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if(pageResources != null) {
				PdfCosDictionary xObjectDictionary= pageResources[PdfNames.XObject] as PdfCosDictionary;
				if(xObjectDictionary != null) {
					string[] xObjectsKeys= xObjectDictionary.Keys;
					foreach(string key in xObjectsKeys) {
						PdfCosStream stream= xObjectDictionary[key] as PdfCosStream;
						if(stream != null) {
							Dictionary<MemoryDesigner,bool> streamContents= this.document.InternalPdfFile.FormatClient.ExitRegistry(stream);
							foreach( KeyValuePair<MemoryDesigner,bool> keyValue in streamContents){
								pageContents.Add(keyValue.Key);
							}
						}
					}
				}
			}

			long nextObjectnUmber= this.document.ShowActivator.InputCount;
			for(int i= 0; i < pageContents.Count; i++) {
				nextObjectnUmber= pageContents[i].AssignObjectNumber(this.document.ShowActivator, nextObjectnUmber);
			}
			this.document.ShowActivator.AddFileOffsets(nextObjectnUmber-1);

			for(int i= 0; i < pageContents.Count; i++) {
				pageContents[i].Write(this.document.ShowActivator, pageContents[i].Number);
			}
			this.document.ShowActivator.InputCount= nextObjectnUmber;

			for(int i= 0; i < pageContents.Count; i++) {
				PdfCosStream stream= pageContents[i] as PdfCosStream;
				if(stream != null) {
					stream.InternalStream= null;
				}
			}
		}

		/// <summary>
		/// Writes only the content streams that carry a /Filter entry, numbering them through
		/// ReplaceActivity before writing them through ChangeToolbox. The data of each written
		/// stream is then set to null; unfiltered streams are left in place.
		/// </summary>
		public void SaveGraphics() {

			if(this.document == null) {
				throw new InvalidOperationException("The page must be included in a document before images can be saved.");
			}

			if(this.document.ShowActivator == null) {
				throw new InvalidOperationException("Save procedure must be initiated using PdfDocument.BeginSave before saving the images.");
			}
			
			long nextObjectnUmber= this.document.ShowActivator.InputCount;

			PdfCosArray contentsArray= this.contentStreamContainer[PdfNames.Contents] as PdfCosArray;
			for(int i= 0; i < contentsArray.Length; i++) {
				PdfCosStream stream= contentsArray[i] as PdfCosStream;
				if(stream != null && stream[PdfNames.Filter] != null) {
					nextObjectnUmber= stream.ReplaceActivity(this.document.ShowActivator, nextObjectnUmber);
				}
			}

			this.document.ShowActivator.AddFileOffsets(nextObjectnUmber-1);

			for(int i= 0; i < contentsArray.Length; i++) {
				PdfCosStream stream= contentsArray[i] as PdfCosStream;
				if(stream != null && stream[PdfNames.Filter] != null) {
					stream.ChangeToolbox(this.document.ShowActivator, stream.DisposeDatabase);
					stream.InternalStream= null;	
				}
			}

			this.document.ShowActivator.InputCount= nextObjectnUmber;
		}

		/// <summary>
		/// Conversion between the visual and standard coordinate systems is handed to
		/// FileCollection with this page as context.
		/// </summary>
		public PdfPoint ConvertVisualPointToStandardPoint(PdfPoint point) {
			return FileCollection.AddToolbar(point, this);
		}

		public PdfPoint ConvertStandardPointToVisualPoint(PdfPoint point) {
			return FileCollection.DeleteDrive(point, this);
		}

		/// <summary>
		/// Converts the top-left and bottom-right corners and reorders them with Min and Max, so
		/// the result has lower-left below and left of upper-right whatever rotation does to the
		/// corners.
		/// </summary>
		public PdfStandardRectangle ConvertVisualRectangleToStandardRectangle(PdfVisualRectangle visualRectangle) {
			PdfPoint start= this.ConvertVisualPointToStandardPoint(new PdfPoint(visualRectangle.Left, visualRectangle.Top));
			PdfPoint end= this.ConvertVisualPointToStandardPoint(new PdfPoint(visualRectangle.Left + visualRectangle.Width, visualRectangle.Top + visualRectangle.Height));
			PdfStandardRectangle standardRectangle= new PdfStandardRectangle(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
			return standardRectangle;
		}
		/// <summary>
		/// Converts both corners and takes absolute differences, so width and height are
		/// non-negative even when rotation swaps the corners.
		/// </summary>
		public PdfVisualRectangle ConvertStandardRectangleToVisualRectangle(PdfStandardRectangle standardRectangle) {
			PdfPoint start= ConvertStandardPointToVisualPoint(standardRectangle.LL);
			PdfPoint end= ConvertStandardPointToVisualPoint(standardRectangle.UR);
			PdfVisualRectangle visualRectangle= new PdfVisualRectangle(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
			return visualRectangle;
		}
	}
}
