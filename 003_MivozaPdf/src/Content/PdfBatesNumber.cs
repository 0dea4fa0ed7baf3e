/*
 * Stamps a provider-generated Bates number string onto each page of a document, reads it back from
 * a page, and strips it again. WriteBatesNumber draws the string inside an /Artifact
 * marked-content block whose properties carry Type Pagination, Subtype BatesN and the string
 * itself. It also records a PieceInfo entry whose Private name is /BatesN. RemoveBatesNumber
 * rewrites the page content streams through the content parser, then deletes each PieceInfo entry
 * carrying that /BatesN marker, on the page and on Form XObjects reached through its resources.
 * ReadBatesNumber and the content removal act only when the page's Contents entry is an array.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Content
{
    public class PdfBatesNumber
    {
      
        internal PdfBatesNumber()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for any null argument before touching a page. Pages are
        /// stamped in order, and the provider's settings string is read once and shared by all
        /// pages.
        /// </summary>
        public static void WriteBatesNumber(PdfFixedDocument document, PdfBatesNumberProvider batesNumberProvider, PdfBatesNumberAppearance batesNumberAppearance)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (batesNumberProvider == null)
            {
                throw new ArgumentNullException("batesNumberProvider");
            }

            if (batesNumberAppearance == null)
            {
                throw new ArgumentNullException("batesNumberAppearance");
            }

			// One properties dictionary is reused for every page. Only its Contents entry changes,
			// and it is set just before each page's marked content begins.
			PdfCosDictionary markedContentProperties = new PdfCosDictionary();
			markedContentProperties[PdfNames.Type] = PdfNames.Pagination;
			markedContentProperties[PdfNames.Subtype] = PdfNames.BatesN;

            string batesNumberSettings = batesNumberProvider.DetachAspect();

            for (int i = 0; i < document.Pages.Count; i++)
            {
                // The page index is zero-based, so the first page asks the provider for index 0.
                string batesNumberString = batesNumberProvider.GenerateBitmap(i);

                PdfStringAppearanceOptions stringAppearanceOptions = new PdfStringAppearanceOptions(batesNumberAppearance.Font, null, batesNumberAppearance.Brush);
                PdfStringLayoutOptions stringLayoutOptions = new PdfStringLayoutOptions();
                stringLayoutOptions.X = batesNumberAppearance.Location.X;
                stringLayoutOptions.Y = batesNumberAppearance.Location.Y;
                stringLayoutOptions.HorizontalAlign = batesNumberAppearance.HorizontalAlign;
                stringLayoutOptions.VerticalAlign = batesNumberAppearance.VerticalAlign;

				markedContentProperties[PdfNames.Contents] = new PdfCosString(batesNumberString);

                document.Pages[i].Graphics.BeginMarkedContent("/Artifact", markedContentProperties);
                document.Pages[i].Graphics.DrawString(batesNumberString, stringAppearanceOptions, stringLayoutOptions);
                document.Pages[i].Graphics.EndMarkedContent();

                PdfCosDictionary pieceInfoDictionary = document.Pages[i].CosDictionary[PdfNames.PieceInfo] as PdfCosDictionary;

                // A PieceInfo entry that is missing or is not a dictionary is replaced by a new
                // one.
                if (pieceInfoDictionary == null)
                {
                    pieceInfoDictionary = new PdfCosDictionary();
                    document.Pages[i].CosDictionary[PdfNames.PieceInfo] = pieceInfoDictionary;
                }

                PdfCosDictionary isoPieceInfo = new PdfCosDictionary();

                // The entry under this key is replaced on each call, so writing twice leaves one
                // entry with the latest settings and time.
                pieceInfoDictionary["/MIVOZAPDF:BatesNumber"] = isoPieceInfo;

                isoPieceInfo["/LastModified"] = new PdfCosString(Component.GenerateBitmap(DateTime.Now));
                // RemoveBatesNumberPieceInfo searches for this /BatesN name to find the entries to
                // clear.
                isoPieceInfo["/Private"] = new PdfCosName("/BatesN");
                isoPieceInfo["/DocSettings"] = new PdfCosString(batesNumberSettings);
            }
        }

        /// <summary>
        /// Parses every content stream of the page with one parser and returns the last string in
        /// its EnableNode list. It returns an empty string when the list is empty or Contents is
        /// not an array.
        /// </summary>
        public static string ReadBatesNumber(PdfPage page)
        {
            string result = "";

			PdfCosArray PageContentArray = page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
 
            if (PageContentArray != null)
            {
				ProjectEditor parser = new ProjectEditor();
				parser.Context = page.ContentStreamContainer;

				for(int i = 0; i < PageContentArray.Length;i++)
				{
					PdfCosStream stream = PageContentArray[i] as PdfCosStream;

					if( stream != null)
					{
						// Each stream's position is put back after parsing, so reading a page
						// leaves the streams where they were before the call.
						long streamPosition = stream.InternalStream.Position;

						parser.ParseContent(stream.DecodedStream, false, false);

						stream.InternalStream.Position = streamPosition;
					}
				}

				parser.HandleEndParsing();

                if (parser.EnableNode.Count > 0)
                {
                    result = parser.EnableNode[parser.EnableNode.Count - 1];
                }
            }

            return result;
        }

        public static void RemoveBatesNumber(PdfPage page)
        {
            // The content streams are rewritten first, and then the /BatesN PieceInfo entries are
            // removed from the page and its Form XObjects.
            RemoveBatesNumberContent(page);
            RemoveBatesNumberPieceInfo(page.CosDictionary);
        }

		/// <summary>
		/// Consecutive streams whose ShowActivator is false are gathered into one buffer, parsed
		/// together and replaced by a single new FlateDecode stream. Every other stream is parsed
		/// alone, and its data is replaced in place. For example, in Contents [A, B, C] with A and
		/// B false and C true, A and B are appended and C triggers the merge. The array becomes [M,
		/// C], and the loop reaches C again at index 1 and parses it alone.
		/// </summary>
		private static void RemoveBatesNumberContent(PdfPage page)
        {
			PdfCosArray PageContentArray = page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (PageContentArray != null)
            {
				ProjectEditor contentParser = new ProjectEditor();
				contentParser.Context = page.ContentStreamContainer;
				contentParser.SortOutline = true;

                PdfBlockStream blockStream = new PdfBlockStream();

                int streamIndex = 0;
                int firstRemoveIndex = -1;
                int removeCount = 0;

                do
                {
					PdfCosStream stream = PageContentArray[streamIndex] as PdfCosStream;

                    if (stream != null)
                    {
                        if (!stream.ShowActivator)
                        {
                            if (firstRemoveIndex == -1)
                            {
                                firstRemoveIndex = streamIndex;
                            }

							// Only the decoded bytes are appended. The run's first index and
							// length are kept so the same entries can be removed afterwards.
							stream.DecodedStream.WriteTo(blockStream);

                            removeCount++;
                        }
                        else if (blockStream.Position > 0)
                        {
                            blockStream.Position = 0;

							contentParser.OpenBookmark = new PdfBlockStream();
							contentParser.ParseContent(blockStream, true, true);
							contentParser.OpenBookmark.Position = 0;

							stream = new PdfCosStream();
							stream[PdfNames.Filter] = PdfNames.FlateDecode;
							stream.InternalStream = SymbolInvoker.CopyMenuItem(contentParser.OpenBookmark);

                            // Removing at the same index repeatedly deletes the whole run, since
                            // each removal shifts the next stream down into that slot.
                            for (; removeCount > 0; removeCount--)
                            {
								PageContentArray.RemoveAt(firstRemoveIndex);
                            }

							PageContentArray.Insert(firstRemoveIndex, stream);

                            // streamIndex is moved back to the merged stream, so the stream right
                            // after the run is visited next.
                            streamIndex = firstRemoveIndex;
                            // The run start is reset and the buffer emptied so that a later run
                            // starts fresh.
                            firstRemoveIndex = -1;
                            blockStream.SetLength(0);
                        }
                        else
                        {
							contentParser.OpenBookmark = new PdfBlockStream();
							contentParser.ParseContent(stream.DecodedStream, true, true);
							contentParser.OpenBookmark.Position = 0;

                            // A stream that had a Filter entry gets the parser output through
                            // SymbolInvoker.CopyMenuItem, the same call used for the merged
                            // FlateDecode streams. An unfiltered stream takes the parser output as
                            // it is.
                            if (stream[PdfNames.Filter] != null)
                            {
								stream.InternalStream = SymbolInvoker.CopyMenuItem(contentParser.OpenBookmark);
                            }
                            else
                            {
								stream.InternalStream = contentParser.OpenBookmark;
                            }
                        }
                    }

                    streamIndex++;
				} while (streamIndex < PageContentArray.Length);

                // A run that reaches the end of the array has no following stream to trigger the
                // merge, so it is merged here.
                if (blockStream.Position > 0)
                {
                    blockStream.Position = 0;

					contentParser.OpenBookmark = new PdfBlockStream();
					contentParser.ParseContent(blockStream, true, true);
					contentParser.OpenBookmark.Position = 0;

					PdfCosStream mergedStream = new PdfCosStream();
					mergedStream[PdfNames.Filter] = PdfNames.FlateDecode;
					mergedStream.InternalStream = SymbolInvoker.CopyMenuItem(contentParser.OpenBookmark);

                    for (; removeCount > 0; removeCount--)
                    {
						PageContentArray.RemoveAt(firstRemoveIndex);
                    }

					PageContentArray.Insert(firstRemoveIndex, mergedStream);

                    blockStream.SetLength(0);
                }
            }
        }

		/// <summary>
		/// Clears each PieceInfo entry marked /BatesN in the given dictionary. It then does the
		/// same for each Form XObject in that dictionary's resources, recursing into their
		/// resources too.
		/// </summary>
		private static void RemoveBatesNumberPieceInfo(PdfCosDictionary dictionary)
        {
			PdfCosDictionary PieceInfoKeys = dictionary[PdfNames.PieceInfo] as PdfCosDictionary;

			if (PieceInfoKeys != null)
			{
				// The loop walks a key array taken before any entry is cleared.
				string[] keyArray = PieceInfoKeys.Keys;

				foreach (string key in keyArray)
				{
					PdfCosDictionary elementPieceInfo = PieceInfoKeys[key] as PdfCosDictionary;

					if (elementPieceInfo != null)
					{
						string elementPrivate = elementPieceInfo.EditComponent("/Private", "");

						if (elementPrivate == "/BatesN")
						{
							// Entries are cleared by storing null, and PieceInfo entries with any
							// other Private value are kept.
							PieceInfoKeys[key] = null;
						}
					}
				}
			}

			PdfCosDictionary ResourceDictionary = dictionary[PdfNames.Resources] as PdfCosDictionary;

			if (ResourceDictionary != null)
			{
				PdfCosDictionary XObjectDictionary = ResourceDictionary[PdfNames.XObject] as PdfCosDictionary;

				if (XObjectDictionary != null)
				{
					string[] keyArray = XObjectDictionary.Keys;

					foreach (string key in keyArray)
					{
						PdfCosDictionary elementXObject = XObjectDictionary[key] as PdfCosDictionary;

						if (elementXObject != null)
						{
							string elementSubtype = elementXObject.EditComponent("/Subtype", "");

							// Only Form XObjects are visited, since they carry their own PieceInfo
							// and resources. Images and other subtypes are skipped.
							if (elementSubtype == "/Form")
							{
								RemoveBatesNumberPieceInfo(elementXObject);
							}
						}
					}
				}
			}
        }
    }
}
