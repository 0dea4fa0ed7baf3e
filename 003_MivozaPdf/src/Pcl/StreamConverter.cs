/*
 * Opens a PDF from a stream and turns it into a lazily loaded object graph. DisposeBuilder checks
 * the header, finds the startxref offset and follows the chain of cross-reference tables or
 * streams into xrefEntries, one trailer per section. ExitRegistry instead rebuilds that table by
 * scanning object headers. NavigateOptions parses objects on demand and caches each one in its
 * entry's Target. Every other method builds on it to resolve the catalog, page tree, name trees,
 * forms and outlines. Security setup (BatchBuildView or BuildDatabase) and then ResolveReference
 * must run before the catalog-based methods. All parsing moves the one input position and reuses
 * readBuffer.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Security;

namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Holds the parse state of one document. Every read seeks the shared input and overwrites the
	/// shared readBuffer, so calls on one instance have to run one after another and none may rely
	/// on buffer contents across another call.
	/// </summary>
	internal class StreamConverter
	{
		/// <summary>
		/// The status a token read must report before its bytes go to Component.CheckView as a
		/// number. In ReadXrefTable any other status rejects the section, and in LoadObjectStream
		/// it leaves that header slot at 0.
		/// </summary>
		private const DialogManager numberToken = default(DialogManager);

		/// <summary>
		/// Wrapper over the caller's stream. Its position is shared state that nearly every method
		/// moves with Seek or Read.
		/// </summary>
		private EmulatorTree input;
		/// <summary>
		/// Reads tokens and objects from input. After BatchBuildView it also holds the security
		/// handler through GenerateBitmap.
		/// </summary>
		private MenuItemSettings parser;
		private PdfSecurityHandler securityHandler;
		/// <summary>
		/// The three bytes after the header marker, as found by UpdateSymbol. It stays null when no
		/// marker is found.
		/// </summary>
		private string pdfVersion;
		/// <summary>
		/// Offset read after the last startxref keyword, or -1 when none was found.
		/// </summary>
		private long startXrefPosition;
		/// <summary>
		/// Set when SplitConnection parses a cross-reference stream section. It is never cleared.
		/// </summary>
		private bool isCrossReferenceStream;
		/// <summary>
		/// One trailer per cross-reference section. ToggleForm appends them newest first, so
		/// trailers[0] is the trailer the startxref offset led to. ExitRegistry inserts at index 0,
		/// so there the last trailer found in the file comes first. Only trailers[0] is consulted
		/// for /Root, /Encrypt, /ID and /Info.
		/// </summary>
		private List<PdfCosStream> trailers;
		/// <summary>
		/// Root dictionary wrapper, set by ResolveReference or RegisterConnection. Every
		/// catalog-based method dereferences it without a null check.
		/// </summary>
		private StubResolver catalog;
		private PdfCosDictionary optionalContent;
		private PdfCosDictionary acroForm;
		private PdfCosDictionaryContainer documentInfo;
		/// <summary>
		/// Indexed by object number; a null slot means no entry. Aspect 'n' means the object sits
		/// at file offset RegisteredTime, 'o' means it is packed in the object stream whose number
		/// is RegisteredTime, and 'f' means free. Target caches the parsed object.
		/// </summary>
		private ActionToken[] xrefEntries;
		/// <summary>
		/// Page objects gathered in tree order by CollectPages. LoadPageTree can also append kids
		/// here, but CleanEditor clears the list between the two walks.
		/// </summary>
		private List<PdfCosObject> pages;
		/// <summary>
		/// Object numbers of leaf page nodes in page order. SortOutline maps an object number back
		/// to a page index with this list.
		/// </summary>
		private List<long> pageObjectNumbers;
		/// <summary>
		/// /Count of the root page node as read by RemoveFunction. It bounds every page-index
		/// method, so those methods throw until RemoveFunction has run.
		/// </summary>
		private int pageCount;
		/// <summary>
		/// 1 MiB scratch buffer shared by every token, object and stream read. A nested
		/// NavigateOptions call overwrites what an outer call left in it.
		/// </summary>
		private byte[] readBuffer = new byte[1048576];
		/// <summary>
		/// Offsets of cross-reference sections already read. ToggleForm uses it so that a /Prev or
		/// /XRefStm chain that loops back stops instead of recursing forever.
		/// </summary>
		private HashSet<long> readXrefPositions = new HashSet<long>();

		/// <summary>
		/// Only wraps the stream. Nothing is read until DisposeBuilder or ExitRegistry runs.
		/// </summary>
		internal StreamConverter(System.IO.Stream input)
		{
			this.input = new EmulatorTree(input);
			parser = new MenuItemSettings(this.input);
			trailers = new List<PdfCosStream>();
			pages = new List<PdfCosObject>();
			pageObjectNumbers = new List<long>();
		}

		/// <summary>
		/// Sets up decryption for a user password. A PathInvoker handler is installed first so the
		/// /Encrypt dictionary itself can be fetched through NavigateOptions before a real handler
		/// exists. If the trailer has no /Encrypt reference, or its target is not a dictionary
		/// container, PathInvoker stays the handler. Only the first /ID element is passed on, and
		/// id is null when /ID is absent.
		/// </summary>
		internal void BatchBuildView(string userPassword)
		{
			securityHandler = new PathInvoker();

			PdfCosObject encryptDict = trailers[0]["/Encrypt"] as ContextStack;
			if (encryptDict != null)
			{
				PdfCosDictionaryContainer encryptDictContainer = NavigateOptions(encryptDict as ContextStack, securityHandler) as PdfCosDictionaryContainer;
				if (encryptDictContainer != null)
				{

					// Replaces nested references inside the encryption dictionary with their
					// objects, so the handler reads direct values. Passing false leaves object
					// numbers untouched.
					ResolveTree(encryptDictContainer, false);
					byte[] id = null;
					PdfCosArray idarr = trailers[0]["/ID"] as PdfCosArray;
					if (idarr != null)
					{
						id = (idarr[0] as PdfCosString).BinaryValue;
					}

					securityHandler = PdfStandardSecurityHandler.RegisterMemory(encryptDictContainer, id, userPassword);

					// From here on the parser reads strings and streams with the password-based
					// handler. BuildDatabase does not do this step.
					parser.GenerateBitmap = securityHandler;
				}
			}
		}

		/// <summary>
		/// Tests a password against the /Encrypt data and returns true when the file has no
		/// encryption reference. checkType 1 runs TestPciture and 2 runs GenerateMemory on the key
		/// and check bytes from EditComponent. Any other value leaves the result true. The new
		/// handler is kept in securityHandler but is not given to the parser.
		/// </summary>
		internal bool BuildDatabase(string password, int checkType)
		{
			bool a = true;
			securityHandler = new PathInvoker();

			PdfCosObject encryptDict = trailers[0]["/Encrypt"] as ContextStack;
			if (encryptDict != null)
			{
				PdfCosDictionaryContainer encryptDictContainer = NavigateOptions(encryptDict as ContextStack, securityHandler) as PdfCosDictionaryContainer;
				if (encryptDictContainer != null)
				{
					ResolveTree(encryptDictContainer, false);
					PdfCosArray idarray = trailers[0]["/ID"] as PdfCosArray;
					byte[] id = (idarray[0] as PdfCosString).BinaryValue;
					byte[] keyData;
					byte[] checkData;
					byte[] extraData1;
					byte[] extraData2;
					byte[] extraData3;
					securityHandler = PdfStandardSecurityHandler.EditComponent(encryptDictContainer, id, password, out keyData, out checkData,
						out extraData1, out extraData2, out extraData3);
					switch (checkType)
					{
						case 1:
							a = (securityHandler as PdfStandardSecurityHandler).TestPciture(keyData, checkData);
							break;
						case 2:
							a = (securityHandler as PdfStandardSecurityHandler).GenerateMemory(keyData, checkData);
							break;
					}
				}
			}
			return a;
		}

		/// <summary>
		/// Builds the catalog from the /Root reference of trailers[0]. It throws
		/// PdfInvalidDataException when the reference is missing or does not load as a dictionary
		/// container. Call it after the security handler is set, since that handler is passed to
		/// the load.
		/// </summary>
		internal void ResolveReference()
		{
			PdfCosObject rootObj = trailers[0][PdfNames.Root] as ContextStack;
			if (rootObj == null)
			{
				throw new PdfInvalidDataException("Root entry is missing in file trailer.");
			}

			PdfCosDictionaryContainer rootDict = NavigateOptions(rootObj as ContextStack, securityHandler) as PdfCosDictionaryContainer;
			if (rootDict == null)
			{
				throw new PdfInvalidDataException("Root object is missing in Pdf file.");
			}

			catalog = new StubResolver(rootDict);
			catalog.UpdateSymbol = rootDict.UpdateSymbol;
			catalog.OriginalObjectNumber = rootDict.UpdateSymbol;
			// Puts the wrapper back into the cross-reference slot. Later lookups of the root's
			// object number then return this catalog instance rather than the bare dictionary.
			xrefEntries[(int)rootDict.UpdateSymbol].Target = catalog;
		}

		/// <summary>
		/// Resolves the optional content properties and, inside its /D dictionary, the /ON, /OFF
		/// and /Locked arrays. Each resolved value is written back in place of its reference. Note
		/// that the local offViews holds /ON and onViews holds /OFF. The /OCProperties dictionary
		/// itself is kept only in optionalContent, not written back into the catalog.
		/// </summary>
		internal void DeployFile()
		{
			optionalContent = catalog[PdfNames.OCProperties] as PdfCosDictionary;

			if (optionalContent == null)
			{
				var ocObj = catalog[PdfNames.OCProperties] as ContextStack;
				if (ocObj != null)
				{
					optionalContent = NavigateOptions(ocObj as ContextStack, securityHandler) as PdfCosDictionary;
				}
			}

			if (optionalContent != null)
			{
				PdfCosDictionary preferedView = optionalContent[PdfNames.D] as PdfCosDictionary;

				if (preferedView == null)
				{
					var preferedViewObj = optionalContent[PdfNames.D] as ContextStack;

					if (preferedViewObj != null)
					{
						preferedView = NavigateOptions(preferedViewObj as ContextStack, securityHandler) as PdfCosDictionary;

						if (preferedView != null)
						{
							// Storing the loaded dictionary back means later readers of /D get the
							// object rather than a reference.
							optionalContent[PdfNames.D] = preferedView;
						}
					}
				}

				if (preferedView != null)
				{
					PdfCosArray offViews = preferedView[PdfNames.ON] as PdfCosArray;

					if (offViews == null)
					{
						var offViewsObj = preferedView[PdfNames.ON] as ContextStack;

						if (offViewsObj != null)
						{
							offViews = NavigateOptions(offViewsObj as ContextStack, securityHandler) as PdfCosArray;

							if (offViews != null)
							{
								preferedView[PdfNames.ON] = offViews;
							}
						}
					}

					PdfCosArray onViews = preferedView[PdfNames.OFF] as PdfCosArray;

					if (onViews == null)
					{
						var onViewsObj = preferedView[PdfNames.OFF] as ContextStack;

						if (onViewsObj != null)
						{
							onViews = NavigateOptions(onViewsObj as ContextStack, securityHandler) as PdfCosArray;

							if (onViews != null)
							{
								preferedView[PdfNames.OFF] = onViews;
							}
						}
					}

					PdfCosArray lockedViews = preferedView[PdfNames.Locked] as PdfCosArray;

					if (lockedViews == null)
					{
						var lockedViewsObj = preferedView[PdfNames.Locked] as ContextStack;

						if (lockedViewsObj != null)
						{
							lockedViews = NavigateOptions(lockedViewsObj as ContextStack, securityHandler) as PdfCosArray;

							if (lockedViews != null)
							{
								preferedView[PdfNames.Locked] = lockedViews;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Resolves the AcroForm dictionary, its /DR resources and their /Font dictionary. The font
		/// dictionary then gets a full ResolveTree walk so that every font it reaches is loaded.
		/// acroForm is kept in the field but not written back into the catalog.
		/// </summary>
		internal void IncreaseClient()
		{
			acroForm = catalog[PdfNames.AcroForm] as PdfCosDictionary;

			if (acroForm == null)
			{
				ContextStack acroObj = catalog[PdfNames.AcroForm] as ContextStack;
				if (acroObj != null)
				{
					acroForm = NavigateOptions(acroObj, securityHandler) as PdfCosDictionary;
				}
			}

			if (acroForm != null)
			{
				PdfCosDictionary dr = acroForm[PdfNames.DR] as PdfCosDictionary;

				if (dr == null)
				{
					var drObj = acroForm[PdfNames.DR] as ContextStack;

					if (drObj != null)
					{
						dr = NavigateOptions(drObj, securityHandler) as PdfCosDictionary;

						if (dr != null)
						{
							acroForm[PdfNames.DR] = dr;
						}
					}
				}

				if (dr != null)
				{
					PdfCosDictionary fonts = dr[PdfNames.Font] as PdfCosDictionary;

					if (fonts == null)
					{
						var fontsObj = dr[PdfNames.Font] as ContextStack;

						if (fontsObj != null)
						{
							fonts = NavigateOptions(fontsObj, securityHandler) as PdfCosDictionary;
							if (fonts != null)
							{
								dr[PdfNames.Font] = fonts;
							}
						}
					}

					if (fonts != null)
					{
						// false keeps object numbers, so fonts still map to their original
						// cross-reference entries.
						ResolveTree(fonts, false);
					}
				}
			}
		}

		/// <summary>
		/// Loads /Info only when trailers[0] holds it as an indirect reference. A direct dictionary
		/// or a missing key leaves documentInfo null.
		/// </summary>
		internal void ConnectRegistry()
		{
			ContextStack infoObj = trailers[0][PdfNames.Info] as ContextStack;
			if (infoObj != null)
			{
				documentInfo = NavigateOptions(infoObj, securityHandler) as PdfCosDictionaryContainer;
			}
		}

		/// <summary>
		/// Expects catalog /Pages to be a dictionary already, as RemoveFunction leaves it.
		/// LoadPageTree first resolves kid references under nodes whose kid count differs from
		/// /Count. pages is then cleared, so only the page objects that CollectPages gathers
		/// remain.
		/// </summary>
		internal void CleanEditor()
		{
			PdfCosDictionary catalogPagesDict = catalog[PdfNames.Pages] as PdfCosDictionary;

			LoadPageTree(catalogPagesDict);

			pages.Clear();

			CollectPages(catalogPagesDict);
		}

		/// <summary>
		/// Loads the root page node, stores it in the catalog in place of its reference, and reads
		/// pageCount from /Count (0 if absent). It throws when /Pages is not an indirect reference,
		/// or when the loaded object is not a dictionary. A second call therefore throws, because
		/// the entry it replaced is no longer a reference.
		/// </summary>
		internal PdfCosDictionary RemoveFunction()
		{
			ContextStack pagesObj = catalog[PdfNames.Pages] as ContextStack;
			if (pagesObj == null)
			{
				throw new PdfInvalidDataException("Pages entry is missing in document catalog.");
			}

			PdfCosDictionaryContainer pagesDict = null;

			PdfCosObject pagesTemp = NavigateOptions(pagesObj, securityHandler);

			if (pagesTemp == null || (pagesTemp.Type != PdfCosObjectType.Dictionary && pagesTemp.Type != PdfCosObjectType.Cos))
			{
				throw new PdfInvalidDataException("Pages object is missing in Pdf file.");
			}

			if (pagesTemp.Type == PdfCosObjectType.Dictionary)
			{
				// A plain dictionary is wrapped so that it carries the object number of the
				// reference it was loaded from. A Cos-typed object is already a container and is
				// used as is.
				pagesDict = new PdfCosDictionaryContainer(pagesTemp as PdfCosDictionary);
				pagesDict.UpdateSymbol = (pagesObj as ContextStack).DisposeDatabase;
				pagesDict.OriginalObjectNumber = (pagesObj as ContextStack).DisposeDatabase;
			}
			else
			{
				pagesDict = pagesTemp as PdfCosDictionaryContainer;
			}
			catalog[PdfNames.Pages] = pagesDict;

			// An indirect /Count is resolved and stored directly, so RegisterMemory below can read
			// it as a number.
			if (pagesDict[PdfNames.Count] != null && pagesDict[PdfNames.Count].Type == PdfCosObjectType.IndirectReference)
			{
				PdfCosObject countTemp = NavigateOptions(pagesDict[PdfNames.Count] as ContextStack, securityHandler);
				pagesDict[PdfNames.Count] = countTemp;
			}
			pageCount = pagesDict.RegisterMemory("/Count", 0);

			return pagesDict;
		}

		/// <summary>
		/// Recursive pre-pass over the page tree. A temporary /Visited entry marks nodes on the
		/// current path, so a cycle of kids returns early instead of recursing forever. The entry
		/// is removed on the way out, so later walks can visit the node again.
		/// </summary>
		private void LoadPageTree(PdfCosDictionary dict)
		{
			if (dict["/Visited"] != null) return;

			dict["/Visited"] = PdfCosNull.EnableComponent;

			PdfCosArray kids = dict[PdfNames.Kids] as PdfCosArray;

			if (kids == null)
			{
				var kidsObj = dict[PdfNames.Kids] as ContextStack;
				if (kidsObj != null)
				{
					kids = NavigateOptions(kidsObj, securityHandler) as PdfCosArray;
				}
			}

			int count = dict.RegisterMemory("/Count", 0);

			if (kids != null)
			{
				// When the number of kids differs from /Count, the node has grandchildren. For
				// example, /Count 5 with 2 kids makes each kid reference get loaded and walked.
				// With /Count 3 and 3 kids, the kids are appended as they stand, references
				// included.
				if (kids.Length != count)
				{
					for (int i = 0; i < kids.Length; i++)
					{
						var lnk = kids[i] as ContextStack;
						if (lnk != null)
						{
							PdfCosObject kid = NavigateOptions(lnk, securityHandler);
							if (kid != null)
							{
								kids[i] = kid;
								// Assumes the loaded kid is a dictionary container. A plain
								// dictionary here would make the cast null.
								LoadPageTree(kid as PdfCosDictionaryContainer);
							}
						}
					}
					kids.OrderDisk = false;
				}
				else
				{
					for (int i = 0; i < kids.Length; i++)
					{
						pages.Add(kids[i]);
					}
				}
			}
			dict.ReduceDirectory("/Visited");
			dict.OrderDisk = false;
		}

		/// <summary>
		/// Depth-first walk that appends every leaf (a node without /Kids) to pages and its
		/// OriginalObjectNumber to pageObjectNumbers, in kid order. It uses the same /Visited guard
		/// as LoadPageTree. References to kids and to /Parent are replaced by the loaded objects.
		/// InheritBox, InheritRotation and InheritResources later rely on this to walk parents
		/// directly.
		/// </summary>
		private void CollectPages(PdfCosDictionary dict)
		{
			if (dict["/Visited"] != null) return;

			dict["/Visited"] = PdfCosNull.EnableComponent;

			PdfCosArray kids = dict[PdfNames.Kids] as PdfCosArray;
			if (kids == null)
			{
				var kidsObj = dict[PdfNames.Kids] as ContextStack;
				if (kidsObj != null)
				{
					kids = NavigateOptions(kidsObj, securityHandler) as PdfCosArray;
				}
			}

			var parentObj = dict[PdfNames.Parent] as ContextStack;
			if (parentObj != null)
			{
				dict[PdfNames.Parent] = NavigateOptions(parentObj, securityHandler);
			}

			if (kids != null)
			{
				for (int i = 0; i < kids.Length; i++)
				{
					PdfCosDictionary kid = kids[i] as PdfCosDictionary;
					if (kid == null)
					{
						var lnk = kids[i] as ContextStack;
						if (lnk != null)
						{
							kid = NavigateOptions(lnk, securityHandler) as PdfCosDictionary;
						}
					}

					if (kid != null)
					{
						kids[i] = kid;
						CollectPages(kid as PdfCosDictionaryContainer);
					}
					else
					{
						// A kid that does not load as a dictionary is dropped, and i is stepped
						// back so the next kid is not skipped. /Count is then lowered on this node
						// and on every ancestor reached through /Parent. For example, kids [A,
						// missing, B] with /Count 3 become [A, B] with /Count 2, and each
						// ancestor's count drops by one too. A count of 0 is left alone.
						kids.RemoveAt(i);
						i--;
						PdfCosDictionary thisKid = dict;
						while (thisKid != null)
						{
							int thiskidCount = thisKid.RegisterMemory(PdfNames.Count, 0);
							if (thiskidCount != 0)
							{
								thiskidCount--;
								thisKid[PdfNames.Count] = new PdfCosNumber(thiskidCount);
							}
							PdfCosDictionary thisParent = thisKid[PdfNames.Parent] as PdfCosDictionary;
							if (thisParent == null)
							{
								var thisParentObj = thisKid[PdfNames.Parent] as ContextStack;
								if (thisParentObj != null)
								{
									thisParent = NavigateOptions(thisParentObj, securityHandler) as PdfCosDictionary;
								}
							}
							thisKid = thisParent;
						}
					}
				}
				kids.OrderDisk = false;
			}
			else
			{
				pages.Add(dict);
				pageObjectNumbers.Add((dict as PdfCosDictionaryContainer).OriginalObjectNumber);
			}
			dict.ReduceDirectory("/Visited");
			dict.OrderDisk = false;
		}

		/// <summary>
		/// Walks the page tree from the catalog's /Pages dictionary and records object numbers of
		/// leaf nodes. Only the root level is handled here; kids are walked by CollectPages, so the
		/// leaves below them are also appended to pages.
		/// </summary>
		internal void TestSymbol()
		{
			PdfCosDictionary catalogPagesDict = catalog[PdfNames.Pages] as PdfCosDictionary;
			TestSymbol(catalogPagesDict);
		}

		private void TestSymbol(PdfCosDictionary dict)
		{
			if (dict["/Visited"] != null) return;

			dict["/Visited"] = PdfCosNull.EnableComponent;

			PdfCosArray kids = dict[PdfNames.Kids] as PdfCosArray;

			if (kids == null)
			{
				var kidsObj = dict[PdfNames.Kids] as ContextStack;
				if (kidsObj != null)
				{
					kids = NavigateOptions(kidsObj, securityHandler) as PdfCosArray;
				}
			}

			if (kids != null)
			{
				for (int i = 0; i < kids.Length; i++)
				{
					PdfCosDictionary kid = kids[i] as PdfCosDictionary;
					if (kid == null)
					{
						var kidObj = kids[i] as ContextStack;
						if (kidObj != null)
						{
							kid = NavigateOptions(kidObj, securityHandler) as PdfCosDictionary;
						}
					}

					if (kid != null)
					{
						kids[i] = kid;
						CollectPages(kid as PdfCosDictionaryContainer);
					}
				}
				kids.OrderDisk = false;
			}
			else
			{
				pageObjectNumbers.Add((dict as PdfCosDictionaryContainer).OriginalObjectNumber);
			}
			dict.ReduceDirectory("/Visited");
			dict.OrderDisk = false;
		}

		/// <summary>
		/// Forces every unloaded cross-reference entry to load, in ascending object number order.
		/// An 'o' entry loads its whole object stream. That stream fills the Target of each member
		/// that belongs to it, so those later slots are skipped when the loop reaches them. Unlike
		/// NavigateOptions, dictionaries loaded here from object streams are stored without a
		/// PdfCosDictionaryContainer wrapper.
		/// </summary>
		internal void ResolveFunction()
		{
			for (int i = 0; i < xrefEntries.Length; i++)
			{
				if (xrefEntries[i] != null && xrefEntries[i].Target == null)
				{
					switch (xrefEntries[i].Aspect)
					{
						case 'n':
							input.Seek(xrefEntries[i].RegisteredTime, System.IO.SeekOrigin.Begin);

							xrefEntries[i].Target = parser.OpenStream(readBuffer);

							PdfCosStream currentStream = xrefEntries[i].Target as PdfCosStream;

							// A stream whose data was not read during parsing, with a positive
							// ClonePciture used below as the seek position for its data, needs its
							// length resolved first. This is done only when /Length is an indirect
							// reference.
							if (currentStream != null && currentStream.ClonePciture > 0 && currentStream.InternalStream == null)
							{
								ContextStack length = currentStream[PdfNames.Length] as ContextStack;
								if (length != null)
								{
									PdfCosNumber ln = NavigateOptions(length, securityHandler) as PdfCosNumber;

									if (ln == null)
									{
										// When the length object cannot be loaded, Width × Height
										// × 3 is used instead. For example, /Width 100 and /Height
										// 50 give 15000 bytes. Missing keys give 0.
										int columns = currentStream.RegisterMemory(PdfNames.Width, 0);
										int rows = currentStream.RegisterMemory(PdfNames.Height, 0);
										ln = new PdfCosNumber((columns * rows) * 3);
									}

									if (ln != null)
									{
										input.Seek(currentStream.ClonePciture, System.IO.SeekOrigin.Begin);

										currentStream.InternalStream =
											parser.
												FormatClient(
													(int)ln.Value,
													(int)currentStream.UpdateSymbol,
													(int)currentStream.PrintVector,
													securityHandler, readBuffer);
									}
								}
							}
							break;
						case 'o':
							ContextStack currentStreamRef = new ContextStack((int)xrefEntries[i].RegisteredTime, 0);
							PdfCosStream streamObj = NavigateOptions(currentStreamRef as ContextStack, securityHandler) as PdfCosStream;
							LoadObjectStream(streamObj, i);
							break;
						case 'f':
							xrefEntries[i].Target = PdfCosNull.EnableComponent;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Finds nameKey in the catalog, or failing that in the catalog's /Names dictionary, and
		/// loads it if it is a reference. The loaded object is written back into whichever
		/// dictionary held it. A container value then gets a full ResolveTree walk that keeps
		/// object numbers. A missing key does nothing.
		/// </summary>
		internal void ChangeResource(string nameKey)
		{
			PdfCosDictionary catalogDict = catalog;
			PdfCosObject namedObject = catalogDict[nameKey];

			if (namedObject == null)
			{
				PdfCosDictionary names = catalogDict[PdfNames.Names] as PdfCosDictionary;

				if (names == null)
				{
					var namesObj = catalog[PdfNames.Names] as ContextStack;

					if (namesObj != null)
					{
						names = NavigateOptions(namesObj, securityHandler) as PdfCosDictionary;
						if (names != null)
						{
							catalog[PdfNames.Names] = names;
						}
					}
				}

				if (names != null)
				{
					catalogDict = names;
					namedObject = catalogDict[nameKey];
				}
			}

			if (namedObject != null)
			{
				if (namedObject.Type == PdfCosObjectType.IndirectReference)
				{
					namedObject = NavigateOptions(namedObject as ContextStack, securityHandler);
				}

				if (namedObject != null)
				{
					catalogDict[nameKey] = namedObject;

					if (namedObject.Type == PdfCosObjectType.Cos || namedObject.Type == PdfCosObjectType.Dictionary || namedObject.Type == PdfCosObjectType.Array)
					{
						ResolveTree(namedObject, false);
					}
				}
			}

		}

		/// <summary>
		/// Loads the outline tree and returns it, or null when the catalog has none. LoadPageTree
		/// runs first so page-tree kids are loaded before the outline walk meets page references.
		/// ResolveTree with true sets each Cos-typed outline object's UpdateSymbol to 0. The
		/// outlines dictionary itself is not written back into the catalog.
		/// </summary>
		internal PdfCosDictionary ResolveAssembly()
		{
			LoadPageTree(catalog[PdfNames.Pages] as PdfCosDictionary);

			PdfCosDictionary outlines = catalog[PdfNames.Outlines] as PdfCosDictionary;

			if (outlines == null)
			{
				var outlinesObj = catalog[PdfNames.Outlines] as ContextStack;

				if (outlinesObj != null)
				{
					outlines = NavigateOptions(outlinesObj, securityHandler) as PdfCosDictionary;
				}
			}

			if (outlines != null)
			{
				ResolveTree(outlines, true);
			}

			return outlines;
		}

		/// <summary>
		/// Resolves /Names and its /JavaScript tree, and stores each back as a direct object. The
		/// JavaScript tree is walked with disconnect true, which zeroes UpdateSymbol on every
		/// Cos-typed object it reaches.
		/// </summary>
		internal void ChangeToolbox()
		{
			PdfCosDictionary names = catalog[PdfNames.Names] as PdfCosDictionary;

			if (names == null)
			{
				var namesObj = catalog[PdfNames.Names] as ContextStack;
				if (namesObj != null)
				{
					names = NavigateOptions(namesObj, securityHandler) as PdfCosDictionary;
					if (names != null)
					{
						catalog[PdfNames.Names] = names;
					}
				}
			}

			if (names != null)
			{
				PdfCosDictionary jsDictionary = names[PdfNames.JavaScript] as PdfCosDictionary;

				if (jsDictionary == null)
				{
					var jsDictionaryObj = names[PdfNames.JavaScript] as ContextStack;
					if (jsDictionaryObj != null)
					{
						jsDictionary = NavigateOptions(jsDictionaryObj, securityHandler) as PdfCosDictionary;
					}
				}

				if (jsDictionary != null)
				{
					names[PdfNames.JavaScript] = jsDictionary;
					ResolveTree(jsDictionary, true);
				}
			}
		}

		/// <summary>
		/// Same pattern as ChangeToolbox for the /EmbeddedFiles name tree. The local embodiedFiles
		/// holds that tree.
		/// </summary>
		internal void RebuildContext()
		{
			PdfCosDictionary names = catalog[PdfNames.Names] as PdfCosDictionary;

			if (names == null)
			{
				var namesObj = catalog[PdfNames.Names] as ContextStack;

				if (namesObj != null)
				{
					names = NavigateOptions(namesObj, securityHandler) as PdfCosDictionary;
					if (names != null)
					{
						catalog[PdfNames.Names] = names;
					}
				}
			}

			if (names != null)
			{
				PdfCosDictionary embodiedFiles = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;

				if (embodiedFiles == null)
				{
					var embfilesObj = names[PdfNames.EmbeddedFiles] as ContextStack;
					if (embfilesObj != null)
					{
						embodiedFiles = NavigateOptions(embfilesObj, securityHandler) as PdfCosDictionary;
					}
				}
				if (embodiedFiles != null)
				{
					names[PdfNames.EmbeddedFiles] = embodiedFiles;

					ResolveTree(embodiedFiles, true);
				}
			}
		}

		/// <summary>
		/// Same pattern as ChangeToolbox for the /Dests name tree.
		/// </summary>
		internal void AllocateDeployment()
		{
			PdfCosDictionary names = catalog[PdfNames.Names] as PdfCosDictionary;

			if (names == null)
			{
				var namesObj = catalog[PdfNames.Names] as ContextStack;
				if (namesObj != null)
				{
					names = NavigateOptions(namesObj, securityHandler) as PdfCosDictionary;
					if (names != null)
					{
						catalog[PdfNames.Names] = names;
					}

				}
			}

			if (names != null)
			{
				PdfCosDictionary dests = names[PdfNames.Dests] as PdfCosDictionary;

				if (dests == null)
				{
					var destsObj = names[PdfNames.Dests] as ContextStack;
					if (destsObj != null)
					{
						dests = NavigateOptions(destsObj, securityHandler) as PdfCosDictionary;
					}
				}

				if (dests != null)
				{
					names[PdfNames.Dests] = dests;

					ResolveTree(dests, true);
				}
			}
		}

		/// <summary>
		/// Returns the page dictionary for a zero-based index with its entries resolved one level.
		/// /Annots is resolved fully only when removeAnnots is set. /Contents is rewritten only
		/// when removeContent is set. /Resources and its six resource subdictionaries are always
		/// resolved. The keys are copied into an array first, so replacing values during the loop
		/// is fine.
		/// </summary>
		internal PdfCosDictionary ReplaceActivity(int pageNumber, bool removeAnnots, bool removeContent)
		{
			if (pageNumber < 0 || pageNumber >= pageCount)
			{
				throw new System.ArgumentOutOfRangeException("pageNumber");
			}

			PdfCosDictionary thePageDict = OpenBookmark(pageNumber);

			string[] keys = thePageDict.Keys;

			foreach (string key in keys)
			{
				switch (key)
				{
					case "/Annots":
						if (!removeAnnots)
						{
							continue;
						}
						ResolveTree(thePageDict[PdfNames.Annots], false);
						break;
					case "/Contents":
						if (!removeContent)
						{
							continue;
						}
						PdfCosObject theObject = thePageDict[PdfNames.Contents];
						if (theObject.Type != PdfCosObjectType.IndirectReference)
						{
							continue;
						}

						// rd keeps the object number, because theObject is overwritten with the
						// loaded object on the next line.
						var refer = theObject as ContextStack;
						long rd = refer.DisposeDatabase;
						theObject = NavigateOptions(refer, securityHandler);
						if (theObject.Type != PdfCosObjectType.Cos)
						{
							continue;
						}

						// Clearing the cached target makes the next lookup of this content object
						// parse it from the file again. The page is then given a one-element array
						// holding the same reference in place of the single reference.
						xrefEntries[rd].Target = null;

						PdfCosArray arr = new PdfCosArray();
						arr.Add(refer);

						thePageDict[PdfNames.Contents] = arr;
						break;
					case "/Resources":
						// Only one level below the resources dictionary is resolved. Objects
						// inside, such as individual fonts, can still be references.
						PdfCosObject resources = thePageDict[PdfNames.Resources];

						if (resources.Type == PdfCosObjectType.IndirectReference)
						{
							resources = NavigateOptions(resources as ContextStack, securityHandler);
						}

						if (resources == null)
						{
							continue;
						}

						thePageDict[PdfNames.Resources] = resources;

						PdfCosDictionary resourcesDict = resources as PdfCosDictionary;
						ContextStack temp = resourcesDict[PdfNames.Font] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.Font] = NavigateOptions(temp, securityHandler);
						}
						temp = resourcesDict[PdfNames.XObject] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.XObject] = NavigateOptions(temp, securityHandler);
						}
						temp = resourcesDict[PdfNames.ColorSpace] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.ColorSpace] = NavigateOptions(temp, securityHandler);
						}
						temp = resourcesDict[PdfNames.Pattern] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.Pattern] = NavigateOptions(temp, securityHandler);
						}
						temp = resourcesDict[PdfNames.Shading] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.Shading] = NavigateOptions(temp, securityHandler);
						}
						temp = resourcesDict[PdfNames.Properties] as ContextStack;
						if (temp != null)
						{
							resourcesDict[PdfNames.Properties] = NavigateOptions(temp, securityHandler);
						}
						resourcesDict.OrderDisk = false;
						break;
					default:
						PdfCosObject element = thePageDict[key];
						if (element.Type == PdfCosObjectType.IndirectReference)
						{
							element = NavigateOptions(element as ContextStack, securityHandler);
							thePageDict[key] = element;
						}
						break;
				}
			}
			thePageDict.OrderDisk = false;
			return thePageDict;
		}

		/// <summary>
		/// Returns a page dictionary with /Resources, the five page boxes and /Rotate inherited
		/// from ancestors. When only removeAnnots is set, xrefEntries is swapped for an array of
		/// new ActionToken copies and the original array is restored before returning. Any Target
		/// set on an entry during the call then lands on a copy.
		/// </summary>
		internal PdfCosDictionary UpdateCondition(int pageNumber, bool removeAnnots, bool removeContent)
		{
			if (pageNumber < 0 || pageNumber >= pageCount)
			{
				throw new System.ArgumentOutOfRangeException("pageNumber");
			}

			ActionToken[] backup = xrefEntries;

			if (removeAnnots && !removeContent)
			{
				ActionToken[] clone = new ActionToken[xrefEntries.Length];
				for (int i = 0; i < clone.Length; i++)
				{
					if (xrefEntries[i] != null)
					{
						clone[i] = new ActionToken(xrefEntries[i]);
					}
				}

				xrefEntries = clone;
			}


			PdfCosDictionary thePageDict = OpenBookmark(pageNumber);



			// Resources are inherited before cloning, so a cloned page carries them too.
			InheritResources(thePageDict);


			if (removeAnnots)
			{
				long originalObjNumber = (thePageDict as PdfCosDictionaryContainer).OriginalObjectNumber;
				// With removeAnnots the page is cloned and keeps the original's
				// OriginalObjectNumber, so it can still be matched to its page. The clone is
				// walked with disconnect true. Its /Annots array is then replaced by a new array
				// holding the same elements, so the clone does not share the array object.
				thePageDict = PageDictionaryCloner.ClonePageDictionary(thePageDict);
				(thePageDict as PdfCosDictionaryContainer).OriginalObjectNumber = originalObjNumber;
				ResolveTree(thePageDict, true);

				PdfCosArray theAnnots = thePageDict[PdfNames.Annots] as PdfCosArray;
				if (theAnnots != null)
				{
					PdfCosArray temp = new PdfCosArray();
					for (int i = 0; i < theAnnots.Length; i++)
					{
						temp.Add(theAnnots[i]);
					}
					thePageDict[PdfNames.Annots] = temp;
				}
			}

			// Boxes and rotation are inherited after cloning, so they are set on the dictionary
			// that is returned.
			InheritBox(thePageDict, PdfNames.MediaBox);
			InheritBox(thePageDict, PdfNames.CropBox);
			InheritBox(thePageDict, PdfNames.TrimBox);
			InheritBox(thePageDict, PdfNames.BleedBox);
			InheritBox(thePageDict, PdfNames.ArtBox);
			InheritRotation(thePageDict);

			xrefEntries = backup;

			return thePageDict;
		}

		/// <summary>
		/// Copies a missing box from the nearest ancestor that has it. At most one of the two loops
		/// can find anything, because /Parent is either a reference or a dictionary. The reference
		/// loop uses only targets already in the cross-reference cache and parses nothing. The
		/// dictionary loop follows the direct parents that CollectPages set, and loads an indirect
		/// box value, caching it. Example: a page without /MediaBox, whose parent also lacks it but
		/// whose grandparent has one, gets the grandparent's array.
		/// </summary>
		private void InheritBox(PdfCosDictionary dict, PdfCosName attributeName)
		{
			if (dict[attributeName] == null)
			{
				PdfCosArray val = null;
				if (dict[PdfNames.Parent] != null)
				{
					var refer = dict[PdfNames.Parent] as ContextStack;
					while (refer != null)
					{
						// Stops at a parent whose entry is missing or not yet loaded as a
						// dictionary, rather than parsing it.
						ActionToken referent = xrefEntries[(int)refer.DisposeDatabase];
						if (referent == null)
						{
							break;
						}
						PdfCosDictionary parentDict = referent.Target as PdfCosDictionary;
						if (parentDict == null)
						{
							break;
						}
						val = parentDict[attributeName] as PdfCosArray;

						if (val != null)
						{
							break;
						}
						refer = parentDict[PdfNames.Parent] as ContextStack;
					}

					PdfCosDictionary parentObj = dict[PdfNames.Parent] as PdfCosDictionary;
					while (parentObj != null)
					{

						val = parentObj[attributeName] as PdfCosArray;

						if (val == null)
						{
							var referObj = parentObj[attributeName] as ContextStack;
							if (referObj != null)
							{
								ActionToken referent = xrefEntries[(int)referObj.DisposeDatabase];
								if (referent == null)
								{
									break;
								}

								if (referent.Target == null)
								{
									referent.Target = NavigateOptions(referObj, securityHandler) as PdfCosArray;
								}

								val = referent.Target as PdfCosArray;
							}
						}

						if (val != null)
						{
							break;
						}

						parentObj = parentObj[PdfNames.Parent] as PdfCosDictionary;
					}
				}
				if (val != null)
				{
					dict[attributeName] = val;
				}
			}
		}

		/// <summary>
		/// Same walk as InheritBox for /Rotate. It looks for a number rather than an array, and
		/// only a number found on an ancestor is copied onto the page.
		/// </summary>
		private void InheritRotation(PdfCosDictionary dict)
		{
			if (dict[PdfNames.Rotate] == null)
			{
				PdfCosNumber rotation = null;

				if (dict[PdfNames.Parent] != null)
				{
					var refer = dict[PdfNames.Parent] as ContextStack;

					while (refer != null)
					{
						ActionToken referent = xrefEntries[(int)refer.DisposeDatabase];
						if (referent == null)
						{
							break;
						}
						PdfCosDictionary parentDict = referent.Target as PdfCosDictionary;
						if (parentDict == null)
						{
							break;
						}

						rotation = parentDict[PdfNames.Rotate] as PdfCosNumber;

						if (rotation != null)
						{
							break;
						}

						refer = parentDict[PdfNames.Parent] as ContextStack;
					}

					PdfCosDictionary parentObj = dict[PdfNames.Parent] as PdfCosDictionary;

					while (parentObj != null)
					{
						rotation = parentObj[PdfNames.Rotate] as PdfCosNumber;

						if (rotation == null)
						{
							var referObj = parentObj[PdfNames.Rotate] as ContextStack;
							if (referObj != null)
							{
								ActionToken referent = xrefEntries[(int)referObj.DisposeDatabase];

								if (referent == null)
								{
									break;
								}
								if (referent.Target == null)
								{
									referent.Target = NavigateOptions(referObj, securityHandler) as PdfCosArray;
								}
								rotation = referent.Target as PdfCosNumber;
							}
						}
						if (rotation != null)
						{
							break;
						}
						parentObj = parentObj[PdfNames.Parent] as PdfCosDictionary;
					}
				}
				if (rotation != null)
				{
					dict[PdfNames.Rotate] = rotation;
				}
			}
		}

		/// <summary>
		/// Same walk as InheritBox for /Resources, with one difference in the dictionary loop. An
		/// indirect /Resources on an ancestor is copied onto the page as the reference itself, and
		/// the walk continues upward. A direct dictionary found higher up then overwrites it at the
		/// end.
		/// </summary>
		private void InheritResources(PdfCosDictionary dict)
		{
			if (dict[PdfNames.Resources] == null)
			{
				PdfCosDictionary resources = null;

				if (dict[PdfNames.Parent] != null)
				{
					var refer = dict[PdfNames.Parent] as ContextStack;

					while (refer != null)
					{
						ActionToken referent = xrefEntries[(int)refer.DisposeDatabase];
						if (referent == null)
						{
							break;
						}
						PdfCosDictionary parentDict = referent.Target as PdfCosDictionary;
						if (parentDict == null)
						{
							break;
						}

						resources = parentDict[PdfNames.Resources] as PdfCosDictionary;

						if (resources != null)
						{
							break;
						}

						refer = parentDict[PdfNames.Parent] as ContextStack;
					}

					PdfCosDictionary parentObj = dict[PdfNames.Parent] as PdfCosDictionary;
					while (parentObj != null)
					{
						resources = parentObj[PdfNames.Resources] as PdfCosDictionary;

						if (resources == null)
						{
							var referObj = parentObj[PdfNames.Resources] as ContextStack;
							if (referObj != null)
							{
								dict[PdfNames.Resources] = referObj;
							}
						}

						if (resources != null)
						{
							break;
						}
						parentObj = parentObj[PdfNames.Parent] as PdfCosDictionary;
					}
				}


				if (resources != null)
				{
					dict[PdfNames.Resources] = resources;
				}
			}
		}

		/// <summary>
		/// Builds a new page dictionary holding only /MediaBox, /CropBox (both inherited first),
		/// /Rotate, /Contents, /Resources and /Group from the original page. It then resolves that
		/// dictionary with disconnect true. The new dictionary has no /Parent, so the second pair
		/// of InheritBox calls has no ancestors to read.
		/// </summary>
		internal PdfCosDictionary DeleteNetwork(int pageNumber)
		{
			if (pageNumber < 0 || pageNumber >= pageCount)
			{
				throw new System.ArgumentOutOfRangeException("pageNumber");
			}


			PdfCosDictionary theOriginalPage = OpenBookmark(pageNumber);

			InheritBox(theOriginalPage, PdfNames.MediaBox);
			InheritBox(theOriginalPage, PdfNames.CropBox);

			PdfCosDictionary thePageDict = new PdfCosDictionary();

			thePageDict[PdfNames.MediaBox] = theOriginalPage[PdfNames.MediaBox];
			thePageDict[PdfNames.CropBox] = theOriginalPage[PdfNames.CropBox];
			thePageDict[PdfNames.Rotate] = theOriginalPage[PdfNames.Rotate];
			thePageDict[PdfNames.Contents] = theOriginalPage[PdfNames.Contents];
			thePageDict[PdfNames.Resources] = theOriginalPage[PdfNames.Resources];
			thePageDict[PdfNames.Group] = theOriginalPage[PdfNames.Group];

			ResolveTree(thePageDict, true);

			InheritBox(thePageDict, PdfNames.MediaBox);
			InheritBox(thePageDict, PdfNames.CropBox);

			return thePageDict;
		}

		/// <summary>
		/// Gives callers the parser, which holds the security handler once BatchBuildView has set
		/// it.
		/// </summary>
		internal MenuItemSettings DeleteMethod
		{
			get
			{
				return parser;

			}
		}
		internal PdfSecurityHandler OrderPackage
		{
			get { return securityHandler; }
		}

		internal string TestPciture
		{
			get { return pdfVersion; }
		}

		internal long GenerateMemory
		{
			get { return startXrefPosition; }
		}

		internal bool RegisterMemory
		{
			get { return isCrossReferenceStream; }
		}

		internal StubResolver EditComponent
		{
			get { return catalog; }
		}

		internal PdfCosDictionary DisconnectEmulator
		{
			get { return optionalContent; }
		}

		internal PdfCosDictionary ReduceDirectory
		{
			get { return acroForm; }
		}

		internal PdfCosDictionaryContainer AllocateNetwork
		{
			get { return documentInfo; }
		}

		/// <summary>
		/// Exposes the cross-reference array itself, so changes made through it affect this reader.
		/// During UpdateCondition the array returned may be the temporary copy.
		/// </summary>
		internal ActionToken[] ProcessActivator
		{
			get { return xrefEntries; }
		}

		internal List<PdfCosObject> OrderDisk
		{
			get { return pages; }
		}

		internal int ReduceNode
		{
			get { return pageCount; }
		}

		/// <summary>
		/// Number of slots in the cross-reference array, which is one more than the highest object
		/// number it can hold. It is not the count of non-null entries.
		/// </summary>
		internal long ConnectAspect
		{
			get { return xrefEntries.Length; }
		}

		/// <summary>
		/// Main entry point for reading a file. It requires the header marker, a positive startxref
		/// offset, and a section chain that loads. It then rejects the file if any 'n' entry's
		/// offset lies outside the stream. For example, an entry at offset 12000 in a 10000-byte
		/// file gives false.
		/// </summary>
		internal bool DisposeBuilder()
		{
			bool validPDF = false;

			if (UpdateSymbol())
			{
				startXrefPosition = ShowActivator();

				if (startXrefPosition > 0 && ToggleForm(readBuffer, startXrefPosition))
				{
					validPDF = true;

					for (int i = 0; i < xrefEntries.Length; i++)
					{
						if (xrefEntries[i] != null && xrefEntries[i].Aspect == 'n')
						{
							if (xrefEntries[i].RegisteredTime < 0 || xrefEntries[i].RegisteredTime >= input.Length)
							{
								validPDF = false;
								break;
							}
						}
					}
				}
			}
			return validPDF;
		}

		/// <summary>
		/// Grows the cross-reference array to newSize, keeping existing entries. It never shrinks
		/// the array, and it creates it on first use.
		/// </summary>
		private void EnsureXrefCapacity(long newSize)
		{
			if (xrefEntries == null)
			{
				xrefEntries = new ActionToken[newSize];
			}
			else if (newSize > xrefEntries.Length)
			{
				ActionToken[] tempUpdates = new ActionToken[newSize];
				System.Array.Copy(xrefEntries, 0, tempUpdates, 0, xrefEntries.Length);
				xrefEntries = tempUpdates;
			}
		}

		/// <summary>
		/// Reads up to 1024 bytes from the start into readBuffer and searches them for the header
		/// marker. The version is the three bytes after the five-byte marker: a marker at index 0
		/// gives bytes 5–7. The method returns whether the marker was found.
		/// </summary>
		internal bool UpdateSymbol()
		{
			input.Seek(0, System.IO.SeekOrigin.Begin);
			input.Read(readBuffer, 0, 1024);

			byte[] pdfDirective = new byte[] { 37, 80, 68, 70, 45 }; // %PDF-

			int pdfDirectiveIndex = AspectContext.DeleteDrive(readBuffer, 0, pdfDirective);

			if (pdfDirectiveIndex >= 0)
			{
				pdfVersion = ReferenceService.BatchBuildView.OpenStream(readBuffer, pdfDirectiveIndex + 5, 3);
			}

			return pdfDirectiveIndex >= 0;
		}
		/// <summary>
		/// Reads the last 4096 bytes, or the whole file when it is shorter, and scans backwards so
		/// the last startxref keyword is the one used. It skips the bytes
		/// AspectContext.DisconnectServer accepts, then converts the run of ASCII digits that
		/// follows. For the tail "startxref", newline, "1234", the result is 1234. It returns -1
		/// when the keyword is absent or nothing was read.
		/// </summary>
		internal long ShowActivator()
		{
			byte[] buffer = new byte[4 * 1024]; // getting the last 4KB
			long startXref = -1;

			long endIndex = input.Length - buffer.Length;
			if (input.Length < buffer.Length)
			{
				endIndex = 0;
			}
			input.Seek(endIndex, System.IO.SeekOrigin.Begin);

			int length = input.Read(buffer, 0, buffer.Length);
			if (length > 0)
			{
				byte[] startxref = new byte[9]; // startxref 

				startxref[0] = 115;
				startxref[1] = 116;
				startxref[2] = 97;
				startxref[3] = 114;
				startxref[4] = 116;
				startxref[5] = 120;
				startxref[6] = 114;
				startxref[7] = 101;
				startxref[8] = 102;


				// Starting at length − 9 keeps the nine-byte comparison inside the bytes actually
				// read.
				for (int i = length - startxref.Length; i >= 0; i--)
				{
					if (AspectContext.AddToolbar(buffer, i, startxref, 0, startxref.Length))
					{
						i = i + 9;
						while (i < length && AspectContext.DisconnectServer(buffer[i]))
						{
							i++;
						}

						int start = i;
						while (i < length && buffer[i] >= 0x30 && buffer[i] <= 0x39)
						{
							i++;
						}

						startXref = (long)Component.CheckView(buffer, start, i - start);
						break;
					}
				}
			}
			return startXref;
		}
		/// <summary>
		/// Reads the section at dictPos and then, recursively, the sections it points to: /XRefStm
		/// first, then /Prev. An offset already read returns true, which ends loops in the chain.
		/// ReadXrefTable and UpdateComponent fill only empty slots, so the first section read (the
		/// newest update) keeps its entries over older ones.
		/// </summary>
		internal bool ToggleForm(byte[] tmpBuffer, long dictPos)
		{
			if (!readXrefPositions.Add(dictPos))
			{
				return true;
			}
			if (ClonePciture(tmpBuffer, dictPos))
			{
				// The section just parsed has appended its trailer, so the last list element
				// belongs to it.
				PdfCosStream stream = trailers[trailers.Count - 1];

				long xref = (long)stream.GenerateMemory("/XRefStm", -1);
				if (xref > 0)
				{
					if (!ToggleForm(tmpBuffer, xref))
					{
						return false;
					}
				}
				long prev = (long)stream.GenerateMemory("/Prev", -1);

				if (prev > 0)
				{
					if (!ToggleForm(tmpBuffer, prev))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Skips the bytes AspectContext.DisconnectServer accepts, then steps back one byte so the
		/// first significant byte is read again by the chosen reader. One particular byte value
		/// selects the table reader, and an ASCII digit selects the stream reader, because a
		/// cross-reference stream starts with an object number. Any other byte fails.
		/// </summary>
		internal bool ClonePciture(byte[] tmpBuffer, long dictPos)
		{
			bool isSuccessful = false;

			input.Seek(dictPos, System.IO.SeekOrigin.Begin);
			int i = input.ReadByte();
			while (AspectContext.DisconnectServer(i))
			{
				i = input.ReadByte();
			}

			input.Seek(-1, System.IO.SeekOrigin.Current);

			if (i == 120)
			{
				isSuccessful = ReadXrefTable(tmpBuffer);
			}
			else if (i >= 48 && i <= 57)
			{
				isSuccessful = SplitConnection(tmpBuffer);
			}
			return isSuccessful;
		}


		/// <summary>
		/// Parses a classic table. The tag must appear in the chunk that input.DeployFile reads
		/// into tmpBuffer. Then come subsections, each a start number and a count followed by that
		/// many offset, generation and flag tokens. The method stops at the first non-digit. The
		/// next two tokens must report dataList and then cancelCount before the trailer dictionary
		/// is parsed and appended as a stream object.
		/// </summary>
		private bool ReadXrefTable(byte[] tmpBuffer)
		{
			int ch;
			DialogManager status;
			int length;

			byte[] xrefTag = new byte[] { 120, 114, 101, 102 };//xref tag

			input.DeployFile(tmpBuffer);

			if (AspectContext.DeleteDrive(tmpBuffer, 0, xrefTag) == -1)
			{
				return false;
			}

			while (true)
			{
				parser.DetachAspect.DetachAspect();
				ch = input.Peek();

				if (!(ch >= 48 && ch <= 57))
				{
					break;
				}

				length = parser.DetachAspect.OpenStream(tmpBuffer, out status);

				if (status != numberToken)
				{
					return false;
				}

				int startingObjNumber = (int)Component.CheckView(tmpBuffer, 0, length);

				length = parser.DetachAspect.OpenStream(tmpBuffer, out status);
				if (status != numberToken)
				{
					return false;
				}

				int lenOfEntries = (int)Component.CheckView(tmpBuffer, 0, length);

				// Rejects negative numbers, and any start plus count larger than the file's byte
				// length. No file can hold more entries than bytes, so this bounds the array
				// growth below.
				if (startingObjNumber < 0 || lenOfEntries < 0 || (long)startingObjNumber + lenOfEntries > input.Length)
				{
					return false;
				}

				EnsureXrefCapacity(startingObjNumber + lenOfEntries);

				for (int i = startingObjNumber; i < startingObjNumber + lenOfEntries; i++)
				{
					length = parser.DetachAspect.OpenStream(tmpBuffer, out status);

					if (status != numberToken)
					{
						return false;
					}

					long pos = (long)Component.CheckView(tmpBuffer, 0, length);

					length = parser.DetachAspect.OpenStream(tmpBuffer, out status);
					if (status != numberToken)
					{
						return false;
					}

					int gen = (int)Component.CheckView(tmpBuffer, 0, length);

					length = parser.DetachAspect.OpenStream(tmpBuffer, out status);

					// The entry's state is the first byte of the third token, which is read
					// without a status check.
					char ch2 = (char)tmpBuffer[0];

					if (pos == 0 && gen == 65535 && ch2 == 'f' && i == 1)
					//  a free entry with zero position and generation 65535 numbered as object 1
					//  means the subsection was wrongly numbered from 1 instead of 0.
					{
						i = 0; //restart numbering at 0 for this entry 
					}

					// A slot that a newer section already filled keeps its entry.
					if (xrefEntries[i] == null)
					{
						xrefEntries[i] = new ActionToken(pos, gen, ch2);
					}
				}
			}

			length = parser.DetachAspect.OpenStream(tmpBuffer, out status);

			if (status != DialogManager.dataList)
			{
				return false;
			}

			length = parser.DetachAspect.OpenStream(tmpBuffer, out status);
			if (status != DialogManager.cancelCount)
			{
				return false;
			}


			// the trailer dictionary follows

			PdfCosDictionary trailerDictionary = parser.CopyMenuItem(tmpBuffer, 0, 0);
			if (trailerDictionary == null)
			{
				return false;
			}

			// The trailer is stored as a stream object so table and stream sections share one
			// trailer list.
			PdfCosStream trailerStream = trailerDictionary.ProcessActivator();

			trailers.Add(trailerStream);

			return true;
		}

		/// <summary>
		/// Parses a cross-reference stream object and uses its dictionary as this section's
		/// trailer. The trailer is appended even when the entry data later fails. The array is
		/// grown to /Size and to cover the stream's own object number. Without /W the result is
		/// false. With /Index, each start and count pair is decoded in turn, and the result
		/// reflects only the last pair.
		/// </summary>
		internal bool SplitConnection(byte[] tmpBuffer)
		{
			bool isSuccessful = false;
			PdfCosStream trailer = parser.OpenStream(tmpBuffer) as PdfCosStream;

			if (trailer != null)
			{
				isCrossReferenceStream = true;

				trailers.Add(trailer);

				int size = trailer.RegisterMemory("/Size", 0);

				EnsureXrefCapacity(size);

				if (trailer.UpdateSymbol >= xrefEntries.Length)
				{
					EnsureXrefCapacity(trailer.UpdateSymbol + 1);
				}

				PdfCosArray w = trailer["/W"] as PdfCosArray;

				if (w != null)
				{
					int w0 = w.UpdateComponent(0);
					int w1 = w.UpdateComponent(1);
					int w2 = w.UpdateComponent(2);

					PdfBlockStream decodedTrailer = trailer.DecodedStream as PdfBlockStream;
					PdfCosArray index = trailer["/Index"] as PdfCosArray;

					if (index == null)
					{
						// With no /Index, one subsection covers objects 0 to /Size − 1.
						isSuccessful = UpdateComponent(decodedTrailer, 0, size, w0, w1, w2);
					}
					else
					{
						for (int i = 0; i < index.Length; i += 2)
						{
							int start = index.UpdateComponent(i);
							int length = index.UpdateComponent(i + 1);
							isSuccessful = UpdateComponent(decodedTrailer, start, length, w0, w1, w2);
						}
					}
				}
			}

			return isSuccessful;
		}

		/// <summary>
		/// Decodes length fixed-width entries starting at object start. Each entry is three
		/// big-endian fields of w0, w1 and w2 bytes. For example, with /W [1 2 1] the bytes 01 00
		/// 1F 00 give type 1, offset 31 and generation 0, stored as 'n'. A range past the array end
		/// returns false before anything is read.
		/// </summary>
		internal bool UpdateComponent(PdfBlockStream xrefStream, int start, int length, int w0, int w1, int w2)
		{
			int n0, n1, n2, i;

			if (start < 0 || length < 0 || (long)start + length > xrefEntries.Length)
			{
				return false;
			}

			for (int cnt = start; cnt < start + length; cnt++)
			{
				n0 = n1 = n2 = 0;
				for (i = 0; i < w0; i++)
				{
					n0 = (n0 << 8) + xrefStream.ReadByte();
				}
				for (i = 0; i < w1; i++)
				{
					n1 = (n1 << 8) + xrefStream.ReadByte();
				}
				for (i = 0; i < w2; i++)
				{
					n2 = (n2 << 8) + xrefStream.ReadByte();
				}

				// The bytes of every entry are consumed even when the slot is already filled, so
				// the stream stays aligned on entry boundaries.
				if (xrefEntries[cnt] == null)
				{
					// A zero-width type field means type 1. Type 2 becomes 'o', with the object
					// stream number as the offset field and the index as the generation. Unknown
					// types get '\0', which the loaders' switches ignore.
					int type = w0 != 0 ? n0 : 1;
					char state = type == 1 ? 'n' : type == 0 ? 'f' : type == 2 ? 'o' : '\0';

					long offset = w1 != 0 ? n1 : 0;
					int generation = w2 != 0 ? n2 : 0;

					xrefEntries[cnt] = new ActionToken(offset, generation, state);
				}
			}

			return true;
		}


		/// <summary>
		/// Returns the object for a reference, parsing it on first use and caching it in the
		/// entry's Target. Only the object number is used; the reference's generation is not
		/// compared. Object 0, numbers outside the array, missing entries and unknown states give
		/// null. A null result is cached as null, so the next call tries again.
		/// </summary>
		internal PdfCosObject NavigateOptions(ContextStack currentRef, PdfSecurityHandler pdfEncrypt)
		{

			PdfCosObject dictEntity = null;

			long objectIndex = currentRef.DisposeDatabase;

			if (objectIndex > 0 && objectIndex < xrefEntries.Length)
			{

				ActionToken xrTableEntry = xrefEntries[objectIndex];

				if (xrTableEntry != null)
				{
					dictEntity = xrTableEntry.Target;

					if (dictEntity == null)
					{
						switch (xrTableEntry.Aspect)
						{
							case 'n':
								input.Seek(xrTableEntry.RegisteredTime, System.IO.SeekOrigin.Begin);
								dictEntity = parser.OpenStream(readBuffer);
								PdfCosStream streamEntity = dictEntity as PdfCosStream;

								// A stream with an indirect /Length has its data read only after
								// that length object is loaded through a recursive call. The call
								// seeks elsewhere and overwrites readBuffer, which is why the data
								// position is sought again afterwards.
								if (streamEntity != null && streamEntity.ClonePciture > 0 && streamEntity.InternalStream == null)
								{
									var lengthRef = streamEntity[PdfNames.Length] as ContextStack;

									if (lengthRef != null)
									{
										PdfCosNumber ln = NavigateOptions(lengthRef, pdfEncrypt) as PdfCosNumber;

										if (ln != null)
										{
											input.Seek(streamEntity.ClonePciture, System.IO.SeekOrigin.Begin);

											streamEntity.InternalStream =
												parser.
													FormatClient(
														(int)ln.Value,
														(int)streamEntity.UpdateSymbol,
														(int)streamEntity.PrintVector,
														pdfEncrypt, readBuffer);
										}
									}
								}
								break;
							case 'o':
								// The containing object stream is itself loaded through this
								// method. It is looked up by the number stored in RegisteredTime,
								// with generation 0.
								ContextStack smRef = new ContextStack((int)xrTableEntry.RegisteredTime, 0);
								PdfCosStream osStm = NavigateOptions(smRef as ContextStack, pdfEncrypt) as PdfCosStream;

								LoadObjectStream(osStm, (int)objectIndex);

								dictEntity = xrefEntries[objectIndex].Target;
								PdfCosDictionary dictEntityDict = dictEntity as PdfCosDictionary;

								if (dictEntityDict != null)
								{
									// A dictionary taken from an object stream is wrapped so it
									// carries its object number, like objects read directly from
									// the file.
									PdfCosDictionaryContainer osObject = new PdfCosDictionaryContainer(dictEntityDict);
									osObject.UpdateSymbol = objectIndex;
									osObject.OriginalObjectNumber = objectIndex;
									xrefEntries[objectIndex].Target = osObject;

									dictEntity = osObject;
								}

								break;
							case 'f':
								dictEntity = PdfCosNull.EnableComponent;
								break;
						}
						xrTableEntry.Target = dictEntity;
					}
				}
			}
			return dictEntity;
		}

		/// <summary>
		/// Reads an object stream's header of /N pairs (object number, offset from /First), then
		/// parses each object. For example, /N 2, /First 12 and the header 10 0 11 25 put object 10
		/// at byte 12 and object 11 at byte 37 of the decoded data. A header number outside 1 to
		/// the last slot throws PdfInvalidDataException. A non-numeric header token leaves 0, which
		/// also throws.
		/// </summary>
		private void LoadObjectStream(PdfCosStream currentStream, int n)
		{
			int num = currentStream.RegisterMemory("/N", 0); // Number of compressed objects
			int first = currentStream.RegisterMemory("/First", 0); // Byte offset of the first compressed object


			int[] objNumbers = new int[num];
			int[] offsets = new int[num];
			DialogManager status;
			PdfBlockStream objectStreamDecoded = currentStream.DecodedStream as PdfBlockStream;
			MenuItemSettings decodedParser = new MenuItemSettings(objectStreamDecoded);
			for (int i = 0; i < num; i++)
			{
				int length = decodedParser.DetachAspect.OpenStream(readBuffer, out status);
				if (status == numberToken)
				{
					objNumbers[i] = (int)Component.CheckView(readBuffer, 0, length);
				}

				length = decodedParser.DetachAspect.OpenStream(readBuffer, out status);
				if (status == numberToken)
				{
					offsets[i] = (int)Component.CheckView(readBuffer, 0, length);
				}
			}
			for (int i = 0; i < num; i++)
			{
				if (objNumbers[i] < 1 || objNumbers[i] >= xrefEntries.Length)
				{
					throw new PdfInvalidDataException(string.Format("Object {0} is out of range (1..{1})", objNumbers[i], xrefEntries.Length - 1));

				}
				objectStreamDecoded.Seek(first + offsets[i], System.IO.SeekOrigin.Begin);
				PdfCosObject enCompressedObj = decodedParser.QuoteIcon(readBuffer, objNumbers[i]);


				// The parsed object is stored only when the entry still says it lives in this
				// stream. An object that a newer section moved elsewhere keeps that newer entry.
				if (xrefEntries[objNumbers[i]].Aspect == 'o' && xrefEntries[objNumbers[i]].RegisteredTime == currentStream.UpdateSymbol)
				{
					xrefEntries[objNumbers[i]].Target = enCompressedObj;
				}
			}
		}

		/// <summary>
		/// Replaces every indirect reference inside each loaded dictionary and array with the
		/// object it points to. References that cannot be loaded become PdfCosNull. Objects loaded
		/// during the loop land in slots that the loop may still reach, and they are processed
		/// there. Referenced objects are not descended into from their parents.
		/// </summary>
		internal void LoadConfig()
		{
			for (int i = 0; i < xrefEntries.Length; i++)
			{
				if (xrefEntries[i] != null)
				{
					if (xrefEntries[i].Target != null)
					{
						switch (xrefEntries[i].Target.Type)
						{
							case PdfCosObjectType.Cos:
							case PdfCosObjectType.Dictionary:
								ResolveDictionary(xrefEntries[i].Target as PdfCosDictionary);
								break;
							case PdfCosObjectType.Array:
								ResolveArray(xrefEntries[i].Target as PdfCosArray);
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks nested direct dictionaries and arrays recursively. The key array is copied first,
		/// so values can be replaced while iterating.
		/// </summary>
		private void ResolveDictionary(PdfCosDictionary dict)
		{
			string[] keys = dict.Keys;
			foreach (string key in keys)
			{
				switch (dict[key].Type)
				{
					case PdfCosObjectType.IndirectReference:
						PdfCosObject obj = NavigateOptions(dict[key] as ContextStack, securityHandler);
						if (obj == null)
						{
							obj = PdfCosNull.EnableComponent;
						}
						dict[key] = obj;
						break;
					case PdfCosObjectType.Dictionary:
						ResolveDictionary(dict[key] as PdfCosDictionary);
						break;
					case PdfCosObjectType.Array:
						ResolveArray(dict[key] as PdfCosArray);
						break;
				}
			}
		}

		private void ResolveArray(PdfCosArray objArray)
		{
			for (int i = 0; i < objArray.Length; i++)
			{
				switch (objArray[i].Type)
				{
					case PdfCosObjectType.IndirectReference:
						PdfCosObject obj = NavigateOptions(objArray[i] as ContextStack, securityHandler);
						if (obj == null)
						{
							obj = PdfCosNull.EnableComponent;
						}
						objArray[i] = obj;
						break;
					case PdfCosObjectType.Dictionary:
						ResolveDictionary(objArray[i] as PdfCosDictionary);
						break;
					case PdfCosObjectType.Array:
						ResolveArray(objArray[i] as PdfCosArray);
						break;
				}
			}
		}

		/// <summary>
		/// Returns the zero-based page index of a leaf page's object number, or -1 when it is not
		/// in pageObjectNumbers. The list is empty until CollectPages or TestSymbol has run.
		/// </summary>
		internal int SortOutline(long objNumber)
		{
			return pageObjectNumbers.IndexOf(objNumber);
		}

		/// <summary>
		/// Finds a page by zero-based index by descending the tree with /Count, without visiting
		/// every leaf. It throws for an index outside 0 to pageCount − 1, and returns null when the
		/// tree does not lead to the page.
		/// </summary>
		internal PdfCosDictionary OpenBookmark(int pageNumber)
		{
			if (pageNumber < 0 || pageNumber >= pageCount)
			{
				throw new System.ArgumentOutOfRangeException("pageNumber");
			}

			PdfCosDictionary catalogPagesDict = catalog[PdfNames.Pages] as PdfCosDictionary;

			int prev = 0;
			PdfCosDictionary thePageDict = OpenBookmark(catalogPagesDict, pageNumber, ref prev);
			return thePageDict;
		}

		/// <summary>
		/// prev is the number of pages before the current subtree. A leaf, meaning /Type /Page or
		/// no /Kids, matches when the index equals prev; otherwise it counts as one page. Example:
		/// root kids A (/Count 3) and B (/Count 2), page 4. A covers 0–2, so prev becomes 3. Inside
		/// B, the first leaf does not match, so prev becomes 4, and the second leaf is returned.
		/// </summary>
		private PdfCosDictionary OpenBookmark(PdfCosDictionary dict, int pageNumber, ref int prev)
		{
			if (dict.EditComponent("/Type", "") == "/Page" || dict[PdfNames.Kids] == null)
			{
				if (pageNumber == prev)
				{
					return dict;
				}
			}

			//This is an intermediate node, so we can skip all the pages under this node:
			int count = dict.RegisterMemory("/Count", 1);
			if (pageNumber >= prev && pageNumber < prev + count)
			{
				//The kid is either here or under this node:
				PdfCosArray kids = dict[PdfNames.Kids] as PdfCosArray;


				if (kids == null)
				{
					var kidsObj = dict[PdfNames.Kids] as ContextStack;
					if (kidsObj != null)
					{
						kids = NavigateOptions(kidsObj, securityHandler) as PdfCosArray;
					}
				}

				if (kids == null)
				{
					return null;
				}

				PdfCosDictionary thePageDict = null;

				for (int i = 0; i < kids.Length; i++)
				{
					thePageDict = kids[i] as PdfCosDictionary;
					if (thePageDict == null)
					{
						var lnkObj = kids[i] as ContextStack;
						if (lnkObj != null)
						{
							thePageDict = NavigateOptions(lnkObj, securityHandler) as PdfCosDictionary;
						}
					}

					thePageDict = OpenBookmark(thePageDict, pageNumber, ref prev);

					if (thePageDict != null)
					{
						return thePageDict;
					}
				}
			}
			else
			{
				prev = prev + count;
			}

			return null;
		}

		/// <summary>
		/// Depth-first walk over a subtree with an explicit stack. It replaces indirect references
		/// with loaded objects. Cos-typed values already in place are not pushed, so a loaded
		/// object is descended into only when it is reached through a reference. After the first
		/// visit its references are replaced, which ends cycles. With disconnect true, each
		/// Cos-typed dictionary popped gets UpdateSymbol 0 and OrderDisk true.
		/// </summary>
		private void ResolveTree(PdfCosObject rootObject, bool disconnect)
		{
			Stack<PdfCosObject> dictionaries = new Stack<PdfCosObject>();

			dictionaries.Push(rootObject);

			while (dictionaries.Count > 0)
			{
				PdfCosObject current = dictionaries.Pop();

				switch (current.Type)
				{
					case PdfCosObjectType.Cos:
					case PdfCosObjectType.Dictionary:
						if (current.Type == PdfCosObjectType.Cos)
						{
							if (disconnect)
							{
								(current as PdfCosDictionaryContainer).UpdateSymbol = 0;
								(current as PdfCosDictionaryContainer).OrderDisk = true;
							}
						}
						PdfCosDictionary dict = current as PdfCosDictionary;
						var keys = dict.Keys;
						for (int i = 0; i < keys.Length; i++)
						{
							current = dict[keys[i]];
							PdfCosObjectType t = current.Type;
							if (t == PdfCosObjectType.IndirectReference)
							{
								current = NavigateOptions(current as ContextStack, securityHandler);
								if (current != null)
								{
									PdfCosObject temp = dict[keys[i]];
									t = current.Type;
									dict[keys[i]] = current;
									if (current.Type == PdfCosObjectType.Cos)
									{
										current = current as PdfCosDictionaryContainer;
										t = PdfCosObjectType.Dictionary;
										PdfCosDictionary currentDict = current as PdfCosDictionary;

										string type = currentDict.EditComponent("/Type", "");
										// A reference to a page or page tree node is put back, and
										// the node is not descended into. This keeps the walk out
										// of the page tree.
										if (type == "/Page" || type == "/Pages")
										{
											t = PdfCosObjectType.IndirectReference;
											dict[keys[i]] = temp;
										}
									}
								}
							}
							if (t == PdfCosObjectType.Array || t == PdfCosObjectType.Dictionary)
							{
								dictionaries.Push(current);
							}
						}
						dict.OrderDisk = false;
						break;
					case PdfCosObjectType.Array:
						PdfCosArray arr = current as PdfCosArray;
						for (int i = 0; i < arr.Length; i++)
						{
							current = arr[i];
							PdfCosObjectType t = current.Type;
							if (t == PdfCosObjectType.IndirectReference)
							{
								current = NavigateOptions(current as ContextStack, securityHandler);
								if (current != null)
								{
									if (current.Type == PdfCosObjectType.Cos)
									{
										PdfCosDictionary currentDict = current as PdfCosDictionary;
										string type = currentDict.EditComponent("/Type", "");

										// In arrays only /Page objects stay as references; /Pages
										// and other Cos objects are replaced and descended into.
										if (type != "/Page")
										{
											arr[i] = current;
											t = PdfCosObjectType.Dictionary;
										}
									}
									else
									{
										t = current.Type;
										arr[i] = current;
									}
								}
							}
							if (t == PdfCosObjectType.Array || t == PdfCosObjectType.Dictionary)
							{
								dictionaries.Push(current);
							}
						}
						arr.OrderDisk = false;
						break;
				}
			}
		}

		/// <summary>
		/// Rebuilds the cross-reference table by scanning tokens from xrefPos to the end of the
		/// input. When the header marker is within the first 1024 bytes there, scanning starts 8
		/// bytes past it (marker plus version). For each object header it records the number,
		/// generation and offset. Every trailer dictionary or /XRef stream found becomes a new
		/// trailers[0]. Always returns true.
		/// </summary>
		internal bool ExitRegistry(long xrefPos)
		{
			input.Position = xrefPos;
			long originalPos = input.Position;
			input.Read(readBuffer, 0, 1024);
			input.Position = originalPos;

			byte[] pdfDirective = new byte[] { 37, 80, 68, 70, 45 }; // %PDF-

			int pdfDirectiveIndex = AspectContext.DeleteDrive(readBuffer, 0, pdfDirective);

			if (pdfDirectiveIndex >= 0)
			{
				input.Position = originalPos + pdfDirectiveIndex + 8;
			}

			PdfCosObject encryptObj = null;
			PdfCosObject idObj = null;
			PdfCosObject rootObj = null;
			PdfCosObject infoObj = null;
			PdfCosObject prevObj = null;

			long thisTrailerPosition = 0;
			long thisTrailerObjectNumber = 0;
			long maxObjectNumber = 0;

			long thisObjectOffset = 0;
			long thisObjectGeneration = 0;
			long thisObjectHL = 0;
			long thisObjectHO = 0;

			List<long[]> trailersList = new List<long[]>();

			int length;

			DialogManager status;

			do
			{
				thisTrailerPosition = input.Position;

				length = parser.DetachAspect.OpenStream(readBuffer, out status);
				// Keeps a sliding window over the last two numbers and their positions. For the
				// tokens 12 then 0, then the cancelInstance status gives number 12, generation 0,
				// at the offset where 12 starts.
				if (status == numberToken)
				{
					thisObjectHO = thisObjectHL;
					thisObjectOffset = thisTrailerObjectNumber;
					thisObjectHL = thisTrailerPosition;
					thisTrailerObjectNumber = (int)Component.CheckView(readBuffer, 0, length);
				}
				if (status == DialogManager.cancelInstance)
				{
					long[] objectBolck = { thisObjectOffset, thisTrailerObjectNumber, thisObjectHO };
					trailersList.Add(objectBolck);

					if (thisObjectOffset > maxObjectNumber)
					{
						maxObjectNumber = thisObjectOffset;
					}

					// Reads past the object's dictionary and any stream data, so the scan does not
					// tokenize inside binary content.
					PdfCosDictionary streamDict = ReadStreamDictionary(ref encryptObj, ref idObj);
					if (streamDict != null)
					{
						string typeName = streamDict.GetKeyValueAsString(PdfNames.Type, "");
						if (typeName == "/XRef")
						{
							if (streamDict[PdfNames.Encrypt] != null)
							{
								encryptObj = streamDict[PdfNames.Encrypt];
							}
							if (streamDict[PdfNames.ID] != null)
							{
								idObj = streamDict[PdfNames.ID];
							}
							if (streamDict[PdfNames.Root] != null)
							{
								rootObj = streamDict[PdfNames.Root];
							}
							if (streamDict[PdfNames.Info] != null)
							{
								infoObj = streamDict[PdfNames.Info];
							}
							if (streamDict[PdfNames.Prev] != null)
							{
								prevObj = streamDict[PdfNames.Prev];
							}
							// Earlier values carry forward when a later trailer omits a key, so
							// each new trailer holds everything seen so far. /Size is the highest
							// object number recorded up to this point plus one.
							PdfCosStream trailer = new PdfCosStream();
							trailer[PdfNames.Size] = new PdfCosNumber(maxObjectNumber + 1);
							trailer[PdfNames.Root] = rootObj;
							trailer[PdfNames.Encrypt] = encryptObj;
							trailer[PdfNames.Info] = infoObj;
							trailer[PdfNames.Prev] = prevObj;
							trailer[PdfNames.ID] = idObj;
							trailers.Insert(0, trailer);
						}
					}
				}

				if (status == DialogManager.cancelCount)
				{
					PdfCosDictionary trailerDict = parser.CopyMenuItem(readBuffer, 0, 0);
					if (trailerDict[PdfNames.Encrypt] != null)
					{
						encryptObj = trailerDict[PdfNames.Encrypt];
					}
					if (trailerDict[PdfNames.ID] != null)
					{
						idObj = trailerDict[PdfNames.ID];
					}
					if (trailerDict[PdfNames.Root] != null)
					{
						rootObj = trailerDict[PdfNames.Root];
					}
					if (trailerDict[PdfNames.Info] != null)
					{
						infoObj = trailerDict[PdfNames.Info];
					}
					if (trailerDict[PdfNames.Prev] != null)
					{
						prevObj = trailerDict[PdfNames.Prev];
					}
					PdfCosStream trailer = new PdfCosStream();
					trailer[PdfNames.Size] = new PdfCosNumber(maxObjectNumber + 1);
					trailer[PdfNames.Root] = rootObj;
					trailer[PdfNames.Encrypt] = encryptObj;
					trailer[PdfNames.Info] = infoObj;
					trailer[PdfNames.Prev] = prevObj;
					trailer[PdfNames.ID] = idObj;
					trailers.Insert(0, trailer);
				}

				// Consumes one byte after this status so the scan keeps moving.
				if (status == DialogManager.variableMap)
				{
					input.ReadByte();
				}

			} while (status != DialogManager.managerEnabled);

			EnsureXrefCapacity(maxObjectNumber + 1);

			// Entries are created in file order, so a later definition of the same object number
			// overwrites an earlier one. The last definition in the file wins.
			for (int i = 0; i < trailersList.Count; i++)
			{
				long[] entry = trailersList[i];
				thisObjectOffset = entry[0];
				thisTrailerObjectNumber = entry[1];
				thisObjectHO = entry[2];
				xrefEntries[thisObjectOffset] = new ActionToken(thisObjectHO, (int)thisTrailerObjectNumber, 'n');
			}

			// Object 0 is always marked free.
			xrefEntries[0] = new ActionToken(0, 65536, 'f');

			return true;
		}

		/// <summary>
		/// Parses the dictionary after an object header, if one follows, and skips its stream data.
		/// It throws when the dictionary cannot be parsed. Encryption and ID values of an /XRef
		/// dictionary go to the caller through the ref parameters. On return the input is
		/// positioned after the data, or after the matching byte pattern when the declared length
		/// does not lead to the expected closing token.
		/// </summary>
		private PdfCosDictionary ReadStreamDictionary(ref PdfCosObject encryptObj, ref PdfCosObject idObj)
		{

			long length = 0;
			DialogManager status;

			long streamOffset = 0;

			PdfCosDictionary streamDict = null;

			parser.DetachAspect.OpenStream(readBuffer, out status);
			if (status == DialogManager.cancelCount)
			{
				streamDict = parser.CopyMenuItem(readBuffer, 0, 0);
				if (streamDict == null)
				{
					throw new PdfInvalidDataException("Cannot parse dictionary.");
				}

				string tempType = streamDict.EditComponent("/Type", "");
				if (tempType == "/XRef")
				{
					if (streamDict[PdfNames.Encrypt] != null)
					{
						encryptObj = streamDict[PdfNames.Encrypt];
					}
					if (streamDict[PdfNames.ID] != null)
					{
						idObj = streamDict[PdfNames.ID];
					}
				}

				// An indirect /Length reads as 0 here. It is set to 1 so the stream is still
				// skipped by the search below, instead of being read token by token.
				length = streamDict.RegisterMemory("/Length", 0);
				if (length == 0 && streamDict[PdfNames.Length] is ContextStack)
					length++;
			}

			while (status != DialogManager.outputHeader && status != DialogManager.childLock && status != DialogManager.variableMap && status != DialogManager.managerEnabled)
			{
				parser.DetachAspect.OpenStream(readBuffer, out status);
			}

			if (status == DialogManager.outputHeader)
			{
				// The data starts after one line-end byte, or after both bytes when a carriage
				// return is followed by a line feed.
				int ch = input.ReadByte();
				if (ch == '\r')
				{
					ch = input.Peek();
					if (ch == '\n')
					{
						input.ReadByte();
					}
				}
				streamOffset = input.Position;

				if (length > 0)
				{
					input.Position = streamOffset + length;
					parser.DetachAspect.OpenStream(readBuffer, out status);

					if (status != DialogManager.containerLength)
					{
						input.Position = streamOffset;

						byte[] endStream = new byte[] { 101, 110, 100, 115, 116, 114, 101, 97, 109 };
						byte[] endObj = new byte[] { 101, 110, 100, 111, 98, 106 };
						int scopeLength = endObj.Length;

						input.Read(readBuffer, 0, scopeLength);

						// Slides a window of scopeLength bytes forward one byte at a time until it
						// equals the first scopeLength bytes of either pattern, or the input ends.
						while (!AspectContext.AddToolbar(readBuffer, 0, endStream, 0, scopeLength) && !AspectContext.AddToolbar(readBuffer, 0, endObj, 0, scopeLength))
						{
							ch = input.ReadByte();

							if (ch == -1)
							{
								break;
							}

							for (int i = 0; i < scopeLength - 1; i++)
							{
								readBuffer[i] = readBuffer[i + 1];
							}
							readBuffer[scopeLength - 1] = (byte)ch;
						}
						length = input.Position - streamOffset - scopeLength;
					}
				}
			}

			return streamDict;
		}

		/// <summary>
		/// Sets the catalog from the already cached Target of the /Root object in trailers[0],
		/// without parsing anything. It must run after that object is loaded, such as after
		/// ResolveFunction; otherwise the wrapper gets null. A missing or direct /Root leaves the
		/// catalog as it was.
		/// </summary>
		internal void RegisterConnection()
		{
			PdfCosDictionary cDict = trailers[0];
			var rootDict = cDict[PdfNames.Root] as ContextStack;
			if (rootDict != null)
			{
				ActionToken rootDictEntry = ProcessActivator[(int)rootDict.DisposeDatabase];
				catalog = new StubResolver(rootDictEntry.Target as PdfCosDictionary);
			}
		}
	}
}
